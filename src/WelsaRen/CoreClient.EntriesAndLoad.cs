/*
 * Turns entries from the model's dds store into '*'-separated text records, and copies a stored
 * file into a local temporary folder. Each public method builds F# async work around dds and
 * blocks on it with RunSynchronously, so callers get a plain string back. A record holds the path,
 * the folder flag, the date as ticks, the display name and the size; listEntries also adds the
 * parent path. loadFile checks its target with isInsideFolder before it opens anything.
 */
using System;
using System.IO;

using Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;


namespace WelsaRen {
	public static partial class CoreClient {

		/// <summary>
		/// A folder skips the store lookup and reports today's date with size 0. A file takes
		/// LastModified and Size from GetFileMetadata.
		/// </summary>
		public static string getFileMetadataJSON(CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient, string path, bool isFolder) {
			var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;
			FSharpAsync<Tuple<DateTime,long>> getDateSize =
				asyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Tuple<DateTime,long>>>(unitVar => {
						if (isFolder) {
							DateTime date = DateTime.Today;
							return asyncBuilder.Return(new Tuple<DateTime, long>(date, 0L));
						} else {
							return
								asyncBuilder.Bind(
									coreClient.Model.dds.GetFileMetadata(path),
									FuncConvert.FromFunc<FileMetaData, FSharpAsync<Tuple<DateTime,long>>>(metadata => {
										DateTime dateTime = metadata.LastModified;
										long size = metadata.Size;
										return asyncBuilder.Return(new Tuple<DateTime, long>(dateTime, size));
									}));
						}
					}));

			// Blocks the calling thread until the lookup finishes, then splits the tuple into date
			// and size.
			var (d, s) = FSharpAsync.RunSynchronously(getDateSize, null, null);
			long t = d.Ticks;
			// Ticks keep the date as one integer of 100-nanosecond intervals. The C# interpolation
			// writes the flag as True or False.
			return $"{path}*{isFolder}*{t}*{Config.nameFromPath(coreClient.Model.dds.GetMountNormalizedPath(path))}*{s}";
		}


		/// <summary>
		/// Builds one record per (path, metadata) pair, joins them with '|', and echoes the result
		/// to standard output. An empty array yields an empty string.
		/// </summary>
		public static string listEntries(CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient, Tuple<string,EntryMetadata>[] res) {
			if (res == null) {
				throw new ArgumentNullException(nameof(res));
			}
			var sep = '|';

			var entries = new string[res.Length];
			for (int i = 0; i < entries.Length; i++) {
				var r = res[i];
				var path = r.Item1;
				var metadata = r.Item2;
				var isFolder = false;
				var dateTime = DateTime.Today;
				long size = 0;
				// Any metadata case other than File counts as a folder and keeps today's date and
				// size 0.
				if (!(metadata is EntryMetadata.File)) {
					isFolder = true;
				}
				if (!isFolder) {
					var m = (EntryMetadata.File)metadata;
					FileMetaData f = m.Item;
					isFolder = false;
					dateTime = f.LastModified;
					size = f.Size;
				}
				
				var parent = Config.getParent(path);
				var name = Config.nameFromPath(coreClient.Model.dds.GetMountNormalizedPath(path));
				// In this F# format, %b prints true or false in lowercase, and %i prints the ticks
				// and the size.
				var fmt = "%s*%b*%i*%s*%s*%i";
				FSharpFunc<string,FSharpFunc<bool,FSharpFunc<long,FSharpFunc<string,FSharpFunc<string,FSharpFunc<long,string>>>>>> format =
					ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string,FSharpFunc<bool,FSharpFunc<long,FSharpFunc<string,FSharpFunc<string,FSharpFunc<long,string>>>>>>,Unit,string,string,Tuple<string,bool,long,string,string,long>>(fmt));
				// The curried formatter takes its arguments one at a time, in the order the format
				// lists them.
				entries[i] = format.Invoke(path).Invoke(isFolder).Invoke(dateTime.Ticks).Invoke(parent).Invoke(name).Invoke(size);
			}

			var ret = String.Join(sep, entries);
			PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<FSharpFunc<string,Unit>,TextWriter,Unit,Unit>("%s")).Invoke(ret);
			return ret;
		}

		public static string loadFile(CoreTypes.ICoreClient<CoreTypes.CoreModel,CoreTypes.CoreMsg> coreClient, string path) {
			string tempDir = Config.tempDir();
			// No separator is inserted, so path is appended directly to the text of tempDir.
			string tempFilePath = tempDir + path;
			if (!isInsideFolder(tempDir, tempFilePath)) {
				throw new ArgumentException($"Path {path} leaves the temporary folder", nameof(path));
			}
			var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

			FSharpAsync<string> getFile =
				asyncBuilder.Bind(
					coreClient.Model.dds.OpenFile(path),
					FuncConvert.FromFunc<Streams.IStream, FSharpAsync<string>>(stream => {
						// File.Create creates the file or overwrites an existing one.
						FileStream tempFile = File.Create(tempFilePath);
						return asyncBuilder.Bind(
							stream.CopyToAsync(new StreamExtensions.SystemStreamStream(tempFile, null), null, null, null, null, null),
							FuncConvert.FromFunc<Unit, FSharpAsync<string>>(_unitVar => {
								Console.WriteLine($"Loaded {path} to {tempFilePath}");
								// Flush(true) pushes the data to disk before the handle and the
								// source stream are closed. The async result is an empty string.
								tempFile.Flush(true);
								tempFile.Dispose();
								stream.Close();
								return asyncBuilder.Return("");
							}));
					}));

			return FSharpAsync.RunSynchronously(getFile, null, null);
		}

		/// <summary>
		/// Example: folder "/tmp/x" becomes "/tmp/x/". "/tmp/x/a.txt" passes, "/tmp/xy/a" fails
		/// thanks to the trailing separator, and "/tmp/x/" itself fails the length check. The
		/// comparison is ordinal and case-sensitive.
		/// </summary>
		private static bool isInsideFolder(string folder, string filePath) {
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fileFull = Path.GetFullPath(filePath);
			return fileFull.StartsWith(baseFull, StringComparison.Ordinal) && fileFull.Length > baseFull.Length;
		}
	}
}
