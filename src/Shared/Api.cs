using Microsoft.FSharp.Core;

namespace Shared
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ApiVersionModule
    {
        /// <summary>
        /// Versions read "major.minor.date"; the client and the server work together while their
        /// major and minor numbers agree, whatever their dates.
        /// </summary>
        public static bool isVersionCompatible(string clientVersion, string serverVersion)
        {
            string[] client = clientVersion.Split('.');
            string[] server = serverVersion.Split('.');
            return client.Length > 1 && server.Length > 1 && client[0] == server[0] && client[1] == server[1];
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Route
    {
        /// <summary>The path on the server of one method of one API type.</summary>
        public static string builder(string typeName, string methodName)
        {
            return "/api/" + typeName + "/" + methodName;
        }
    }
}
