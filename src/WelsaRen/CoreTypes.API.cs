using System;
using System.Net.Http;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Shared;
using Thoth.Json.Net;

namespace WelsaRen
{
    public static partial class CoreTypes
    {
        /// <summary>
        /// The server's API: each method posts the Thoth JSON of its argument (a tuple as an
        /// array, unit as null; Config's extra coders) to Config.server at the path
        /// Route.builder("API", method) gives, and reads the JSON of its result. An answer other
        /// than 200 fails the async.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class API
        {
            private static readonly HttpClient client = new HttpClient(Config.getHandler(new HttpClientHandler()));

            public static FSharpFunc<Tuple<LoginModel, DeviceRegistration>, FSharpAsync<FSharpResult<TokenResult, FSharpList<LoginError>>>> Login =>
                call<Tuple<LoginModel, DeviceRegistration>, FSharpResult<TokenResult, FSharpList<LoginError>>>("Login");

            public static FSharpFunc<Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>, FSharpAsync<FSharpMap<Guid, Device>>> GetDevicesForUser =>
                call<Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>, FSharpMap<Guid, Device>>("GetDevicesForUser");

            public static FSharpFunc<string, FSharpAsync<FSharpMap<Guid, FSharpList<SharedWithMe>>>> GetSharedWithMe =>
                call<string, FSharpMap<Guid, FSharpList<SharedWithMe>>>("GetSharedWithMe");

            public static FSharpFunc<Tuple<FSharpOption<string>, Guid, Guid>, FSharpAsync<FSharpOption<SharedWithMe>>> IsSharedWithMe =>
                call<Tuple<FSharpOption<string>, Guid, Guid>, FSharpOption<SharedWithMe>>("IsSharedWithMe");

            public static FSharpFunc<Tuple<string, string, EntryMetadata, Guid>, FSharpAsync<Tuple<Guid, FSharpList<ShareMember>>>> CreateShare =>
                call<Tuple<string, string, EntryMetadata, Guid>, Tuple<Guid, FSharpList<ShareMember>>>("CreateShare");

            public static FSharpFunc<Tuple<string, Guid>, FSharpAsync<Tuple<string, FSharpList<ShareMember>>>> GetShare =>
                call<Tuple<string, Guid>, Tuple<string, FSharpList<ShareMember>>>("GetShare");

            public static FSharpFunc<Tuple<FSharpOption<string>, EventType>, FSharpAsync<Unit>> Event =>
                call<Tuple<FSharpOption<string>, EventType>, Unit>("Event");

            public static FSharpFunc<Unit, FSharpAsync<long>> Ticks => call<Unit, long>("Ticks");

            public static FSharpFunc<Unit, FSharpAsync<string>> ApiVersion => call<Unit, string>("ApiVersion");

            private static FSharpFunc<TArg, FSharpAsync<TResult>> call<TArg, TResult>(string methodName) =>
                FSharpFunc<TArg, FSharpAsync<TResult>>.FromConverter(arg => FSharpAsync.AwaitTask(post<TArg, TResult>(methodName, arg)));

            private static async System.Threading.Tasks.Task<TResult> post<TArg, TResult>(string methodName, TArg arg)
            {
                FSharpOption<ExtraCoders> extra = FSharpOption<ExtraCoders>.Some(Config.extra);
                string body = Encode.Auto.toString<TArg>(0, arg, null, extra, null);
                string url = Config.server + Route.builder("API", methodName);
                using StringContent content = new StringContent(body, Encoding.UTF8, "application/json");
                using HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false);
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new HttpRequestException($"{methodName}: the server answered {(int)response.StatusCode} {text}", null, response.StatusCode);
                }
                FSharpResult<TResult, string> result = Decode.fromString(Decode.Auto.generateDecoderCached<TResult>(null, extra), text);
                if (result.IsError)
                {
                    throw new FormatException($"{methodName}: the answer could not be read: {result.ErrorValue}");
                }
                return result.ResultValue;
            }
        }
    }
}
