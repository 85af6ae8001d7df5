// Stand-in for the program's back end: the HTTP API, POST /api/API/<Method>.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;

namespace Server
{
    /// <summary>
    /// The body is the Thoth Auto JSON of the method's argument (a tuple as a JSON array, unit as
    /// null) and the answer the JSON of its result. An unknown token answers 401, a body that does
    /// not read as the argument 400, an unknown share 404, an unknown method 404.
    /// </summary>
    internal static class Api
    {
        /// <summary>The version the server answers to ApiVersion.</summary>
        public const string Version = "1.0.20230719";

        public static async Task<IResult> Handle(string method, HttpRequest request, Store store)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.Body))
            {
                body = await reader.ReadToEndAsync();
            }
            switch (method)
            {
                case "Login":
                    return Call<Tuple<LoginModel, DeviceRegistration>, FSharpResult<TokenResult, FSharpList<LoginError>>>(body, a => store.Login(a.Item1, a.Item2));
                case "GetDevicesForUser":
                    return Call<Tuple<string, FSharpOption<Guid>, FSharpList<Guid>>, FSharpMap<Guid, Device>>(body, a => store.GetDevicesForUser(a.Item1, a.Item2, a.Item3));
                case "GetSharedWithMe":
                    return Call<string, FSharpMap<Guid, FSharpList<SharedWithMe>>>(body, store.GetSharedWithMe);
                case "IsSharedWithMe":
                    return Call<Tuple<FSharpOption<string>, Guid, Guid>, FSharpOption<SharedWithMe>>(body, a => store.IsSharedWithMe(a.Item1, a.Item2, a.Item3));
                case "CreateShare":
                    return Call<Tuple<string, string, EntryMetadata, Guid>, Tuple<Guid, FSharpList<ShareMember>>>(body, a => store.CreateShare(a.Item1, a.Item2, a.Item3, a.Item4));
                case "GetShare":
                    return Call<Tuple<string, Guid>, Tuple<string, FSharpList<ShareMember>>>(body, a => store.GetShare(a.Item1, a.Item2));
                case "Event":
                    return Call<Tuple<FSharpOption<string>, EventType>, Unit>(body, a =>
                    {
                        lock (store.Gate)
                        {
                            store.Resolve(a.Item1);
                        }
                        Console.WriteLine("event: " + a.Item2);
                        return null;
                    });
                case "Ticks":
                    return Call<Unit, long>(body, _ => DateTime.UtcNow.Ticks);
                case "ApiVersion":
                    return Call<Unit, string>(body, _ => Version);
                default:
                    return Results.NotFound("no method " + method);
            }
        }

        private static IResult Call<TArg, TResult>(string body, Func<TArg, TResult> method)
        {
            FSharpResult<TArg, string> argument;
            try
            {
                argument = Json.Read<TArg>(body);
            }
            catch (Exception e)
            {
                return Results.BadRequest(e.Message);
            }
            if (argument.IsError)
            {
                return Results.BadRequest(argument.ErrorValue);
            }
            try
            {
                return Results.Content(Json.Write(method(argument.ResultValue)), "application/json");
            }
            catch (UnknownTokenException)
            {
                return Results.Unauthorized();
            }
            catch (NotFoundException e)
            {
                return Results.NotFound(e.Message);
            }
        }
    }
}
