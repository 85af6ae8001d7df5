// Stand-in for the program's back end: how API bodies and hub messages are written as JSON.
using System;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using Thoth.Json.Net;

namespace Server
{
    /// <summary>
    /// Thoth Auto JSON with two extra coders: int64 travels as a string, and a field whose static
    /// type is obj is written by the runtime type of its value (a JToken as itself) and read back
    /// as the raw JToken.
    /// </summary>
    internal static class Json
    {
        private static readonly FSharpOption<ExtraCoders> extra = FSharpOption<ExtraCoders>.Some(
            Extra.withCustom<object>(
                FSharpFunc<object, JToken>.FromConverter(EncodeObject),
                FSharpFunc<string, FSharpFunc<JToken, FSharpResult<object, Tuple<string, ErrorReason>>>>.FromConverter(path =>
                    FSharpFunc<JToken, FSharpResult<object, Tuple<string, ErrorReason>>>.FromConverter(token =>
                        Decode.value<string, object, Tuple<string, ErrorReason>>(path, token))),
                Extra.withInt64(Extra.empty)));

        private static JToken EncodeObject(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            if (value is JToken token)
            {
                return token;
            }
            return Encode.AutoModule.LowLevel.generateEncoderCached<object>(value.GetType(), null, extra, null).Invoke(value);
        }

        internal static string Write<T>(T value)
        {
            return Encode.Auto.toString<T>(0, value, null, extra, null);
        }

        internal static FSharpResult<T, string> Read<T>(string json)
        {
            return Decode.fromString(Decode.Auto.generateDecoderCached<T>(null, extra), json);
        }
    }
}
