/*
 * Builds '*'-separated result strings for a file-system entry and wraps them, or empty strings, in
 * tasks. ResultForPath awaits the folder flag, ResultForEntry fetches time and size, and
 * MakeResultString formats and prints the line.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace WelsaRen
{
    public static partial class CoreClient
    {
        static string MakeResultString(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient, string path, bool isFolder, long time, long size)
        {
            var parent = Config.getParent(path);
            // The name is taken from the mount-normalized path, while the parent comes from the
            // raw path.
            var name = Config.nameFromPath(coreClient.Model.dds.GetMountNormalizedPath(path));
            // Field order is path, folder flag, ticks, parent, name, size; invariant culture keeps
            // the numbers free of locale separators.
            var str = string.Join("*",
                path,
                isFolder ? "true" : "false",
                time.ToString(CultureInfo.InvariantCulture),
                parent,
                name,
                size.ToString(CultureInfo.InvariantCulture));
            // Each result is also echoed to the console.
            Console.WriteLine(str);
            return str;
        }

        static async Task<string> ResultForEntry(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient, string path, bool isFolder)
        {
            Tuple<DateTime, long> dateTimeSize = await GetDateTimeSize(coreClient, path, isFolder);
            // The time is passed as DateTime ticks.
            return MakeResultString(coreClient, path, isFolder, dateTimeSize.Item1.Ticks, dateTimeSize.Item2);
        }

        static async Task<string> ResultForPath(CoreTypes.ICoreClient<CoreTypes.CoreModel, CoreTypes.CoreMsg> coreClient, string path, Task<bool> isFolder)
        {
            return await ResultForEntry(coreClient, path, await isFolder);
        }

        static Task<string> EmptyResultTask()
        {
            return Task.FromResult("");
        }

        /// <summary>
        /// The empty result comes only after step completes; if step faults, the exception
        /// propagates instead.
        /// </summary>
        static async Task<string> EmptyResultAfter(Task step)
        {
            await step;
            return "";
        }

        static Task Done()
        {
            return Task.CompletedTask;
        }
    }
}
