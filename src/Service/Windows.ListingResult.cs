using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Service;
using Shared;

namespace Service
{
    internal static partial class Windows
    {
        /// <summary>
        /// The last step of the cached listing: the fetched entries become the task's result.
        /// </summary>
        [Serializable]
        internal sealed class FilesLoader : FSharpFunc<Tuple<string, EntryMetadata>[], ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>>
        {
            public QuickFileService @this;

            internal FilesLoader(QuickFileService @this)
            {
                this.@this = @this;
            }

            public override ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]> Invoke(Tuple<string, EntryMetadata>[] files)
            {
                return new ResumableCode<TaskStateMachineData<Tuple<string, EntryMetadata>[]>, Tuple<string, EntryMetadata>[]>(new ResultSetter(files).Invoke);
            }
        }

        internal sealed partial class FileMetaDataHolder : FSharpFunc<AsyncActivation<FileMetaData>, AsyncReturn>
        {
            public override AsyncReturn Invoke(AsyncActivation<FileMetaData> ctxt)
            {
                return AsyncActivation<FileMetaData>.Success(ctxt, fInfo);
            }
        }
    }
}
