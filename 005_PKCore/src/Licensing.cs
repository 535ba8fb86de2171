/*
 * Decides whether the running application may start. An internal product build is accepted
 * outright; otherwise a license is read from a block appended to the end of the executable,
 * decoded with a key derived from the bytes before it, and checked against its own MD5 and a
 * one-byte sum. The unpacked MessagePack record must list the current product and platform.
 * Records flagged for server checking also need a challenge answer from the license server, and
 * every failure ends in an ExitException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;

using infinity.helpers;
using MsgPack.Serialization;
using MsgPack;

using PKCore.Attributes;

namespace PKCore
{
    public static class Licensing
    {
        /// <summary>
        /// Tries the internal-build license first, then the patched executable, so internal builds
        /// never read their own file.
        /// </summary>
        public static License EnsureLicensed()
        {
            var license = new License();
            if (license.valid)
                return license;

            license = License.FromPatchedExe();
            if (license.valid)
                return license;

            throw new ExitException(EExitCode.InvalidLicense);
        }

        public class LicenseStruct
        {
            public string guid, name, email;
            public bool server;
            public Dictionary<int, Meta.EPlatform> products;
            public Dictionary<string, MessagePackObject> features;

            /// <summary>
            /// Product IDs in a license map to GUIDs through the ID and GUID attributes on
            /// EProduct; entries without an ID, such as the internal product, are left out. A match
            /// needs the same GUID as this app and a platform flag value that includes the current
            /// platform.
            /// </summary>
            public bool ContainsCurrentProductAndPlatform
            {
                get
                {
                    var pdict = Helpers.EnumerateEnum<EProduct>()
                        .Select(p => Helpers.MakeKeyValuePair(p.GetAttr<IDAttribute>()?.id, p.GetAttr<GUIDAttribute>()?.guid))
                        .Where(p => p.Key != null)
                        .ToDictionary();

                    return products.Any(p => pdict.TryGetValue(p.Key, out var guid) && guid == Meta.AppGUID && p.Value.HasFlag(Meta.Platform));
                }
            }
        }

        public class License
        {
            internal const string LICENSE_SERVER_URL = @"http://applications.licensing.example/cgi-bin/validate-pk-license.php";

            internal readonly LicenseStruct licensestruct;
            internal readonly bool valid;

            public string LicenseeName => licensestruct.name;
            public bool IsSuperuser { get; private set; }

            public TResult FeatureEnum<TResult>(string featureName, TResult defaultResult) where TResult : struct, Enum =>
                Helpers.TryParseEnum<TResult>(Feature<string>(featureName)) ?? defaultResult;

            /// <summary>
            /// Feature names are upper-cased before lookup, so stored keys must be upper case. A
            /// missing feature table or key yields the default, as does a value that is neither of
            /// the requested type nor has a static Parse(string).
            /// </summary>
            public TResult Feature<TResult>(string featureName, TResult defaultResult = default)
            {
                if (licensestruct.features is null)
                    return defaultResult;

                if (!licensestruct.features.TryGetValue(featureName.ToUpper(), out var val))
                    return defaultResult;

                if (val.IsTypeOf<TResult>() ?? false)
                    return (TResult)val.ToObject();

                MethodInfo method;
                if ((method = typeof(TResult).GetMethod("Parse", new[] { typeof(string) })) != null)
                    return (TResult)method.Invoke(null, new object[] { val });

                return defaultResult;
            }

            public bool HasFeature(string featureName)
            {
                if (licensestruct.features != null && licensestruct.features.TryGetValue(featureName.ToUpper(), out var val))
                    return (val.IsTypeOf<bool>() ?? false) == false;

                return false;
            }

            /// <summary>
            /// Without an internal product whose GUID equals this app's, the object is left with
            /// valid false and no record.
            /// </summary>
            public License()
            {
                if (Helpers.EnumerateEnum<EProduct>()
                        .Any(p => p.GetAttr<GUIDAttribute>()?.guid == Meta.AppGUID &&
                            p.GetAttr<InternalAttribute>() != null))
                {
                    valid = true;
                    licensestruct = new LicenseStruct
                    {
                        name = "INTERNAL",
                        email = "",
                        server = false
                    };
                }
            }

            /// <summary>
            /// The last byte must equal the sum of all earlier bytes mod 256: for bytes 200 and 100
            /// it must be 44, because 300 mod 256 is 44. A null input or a wrong sum leaves the
            /// license invalid.
            /// </summary>
            internal License(IEnumerable<byte> licencebytes, bool superuser)
            {
                var checksum_a = licencebytes?.DropRight(1).Aggregate((byte)0, (b, a) => (byte)((a + b) % 256));
                if (checksum_a is null || checksum_a != licencebytes.Last())
                    return;

                using (var mem = licencebytes
                    .DropRight(1)
                    .ToArray()
                    .ToStream())
                {
                    var packer = MessagePackSerializer.Get<LicenseStruct>();
                    licensestruct = packer.Unpack(mem);

                    // A record for another product or platform returns before valid is set.
                    if (!licensestruct.ContainsCurrentProductAndPlatform)
                        return;
                }

                // The server check throws on failure, so valid is only set after it succeeds.
                if (licensestruct.server)
                    attempt_server_auth(licensestruct.guid);

                valid = true;
                IsSuperuser = superuser;
            }

            /// <summary>
            /// Returns the MD5 of the ASCII bytes as 32 lowercase hex digits without dashes.
            /// </summary>
            static string md5(string input)
            {
                byte[] temp = Encoding.ASCII.GetBytes(input);
                MD5 calc = MD5.Create();

                return BitConverter.ToString(calc.ComputeHash(temp)).Replace("-", "").ToLower();
            }

            /// <summary>
            /// The challenge is the day count since a fixed epoch plus a random number from 0 to
            /// 999. The answer must be user GUID, app GUID and the md5 of rand + (days mod 100) to
            /// the power (rand mod 8). For days 9000 and rand 13 that is 13 + 0^5, so md5("13").
            /// </summary>
            static void attempt_server_auth(string user_guid)
            {
                int days = (int)(DateTime.Now.ToUniversalTime() - new DateTime(2000, 1, 1)).TotalDays;

                CursorPosition.GetCursorPos(out CursorPosition.PointInter cursorPos);
                // The cursor position and clock ticks only seed the random challenge number.
                int rand = new Random(cursorPos.X + cursorPos.Y + (int)DateTime.Now.Ticks).Next(0, 1000);

                var req_key = $"{days},{rand}";

                var request = $"user={Uri.EscapeDataString(user_guid)}&product={Uri.EscapeDataString(Meta.AppGUID)}&platform={Uri.EscapeDataString(Meta.Platform.GetDescription())}&question={req_key}";
                try
                {
                    var response = Post(LICENSE_SERVER_URL, request, "application/x-www-form-urlencoded");

                    var expected = user_guid + Meta.AppGUID + md5((rand + Math.Pow(days % 100, rand % 8)).ToString());
                    if (response is string actual && actual == expected)
                        return;

                    // This mismatch exception is also caught below and thrown again with its
                    // message.
                    throw new ExitException(EExitCode.InvalidLicense);
                }
                catch (Exception e)
                {
                    throw new ExitException(EExitCode.InvalidLicense, e.Message);
                }
            }

            /// <summary>
            /// Writes the UTF-8 body with its length and content type, then returns the whole
            /// response body as text; gzip and deflate replies are decoded.
            /// </summary>
            static string Post(string uri, string data, string contentType, string method = "POST")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data);

                HttpWebRequest req = WebRequest.Create(uri) as HttpWebRequest;
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                req.ContentLength = bytes.Length;
                req.ContentType = contentType;
                req.Method = method;

                using (Stream reqStream = req.GetRequestStream())
                    reqStream.Write(bytes, 0, bytes.Length);

                using (var resp = req.GetResponse() as HttpWebResponse)
                using (Stream respStream = resp.GetResponseStream())
                using (var respReader = new StreamReader(respStream))
                    return respReader.ReadToEnd();
            }
            /// <summary>
            /// The executable ends with the payload length stored bitwise inverted in two bytes,
            /// and the payload sits just before it.
            /// </summary>
            internal static License FromPatchedExe()
            {
                using (var fs = File.OpenRead(Meta.AppExeFile))
                using (var br = new BinaryReader(fs))
                {
                    fs.Seek(-2, SeekOrigin.End);
                    // Complementing turns a stored -101 into 100; a stored value of zero or more
                    // gives a negative length, which counts as unpatched.
                    var json_len = ~br.ReadInt16();

                    if (json_len < 0)
                        return new License();

                    // Up to 1 MiB of bytes before the payload serve as padding. For a 500-byte
                    // file with a 100-byte payload it is min(1048678, 500) - 102 = 398 bytes,
                    // starting at the file start.
                    var padding_len = Math.Min(1024 * 1024 + json_len + 2, (int)fs.Length) - json_len - 2;

                    fs.Seek(-padding_len - json_len - 2, SeekOrigin.End);
                    var padding_bytes = br.ReadBytes(padding_len);
                    var json_bytes = br.ReadBytes(json_len);

                    // The key is the MD5 of the padding with each byte inverted, repeated
                    // cyclically and XORed over the payload.
                    var pad_derived_bytes = padding_bytes.CalcMD5().Select(b => (byte)~b);
                    var msgpacked_bytes = json_bytes
                        .Zip(pad_derived_bytes.Cyclical())
                        .Select(pair => (byte)(pair.Item1 ^ pair.Item2)).ToArray();

                    // The last 16 decoded bytes must equal the MD5 of the rest; the rest, whose
                    // last byte is the sum check, goes to the unpacking constructor.
                    var msgpacked_md5a = msgpacked_bytes.TakeLast(16).ToArray();

                    if (!msgpacked_bytes.DropRight(16).ToArray().CalcMD5().AllElementsEqualTo(msgpacked_md5a))
                        return new License();

                    return new License(msgpacked_bytes.DropRight(16), false);
                }
            }
        }

        /// <summary>
        /// Reads the screen cursor position through user32 GetCursorPos.
        /// </summary>
        static class CursorPosition
        {
            public struct PointInter
            {
                public int X;
                public int Y;
            }

            [DllImport("user32.dll")]
            public static extern bool GetCursorPos(out PointInter lpPoint);
        }

        /// <summary>
        /// ID values are the keys used in a license's product table. The Internal attribute marks
        /// the product whose builds start without a license.
        /// </summary>
        public enum EProduct
        {
            [ID(1), Description("PKCommandLine"), GUID("99ed89c1-3d3a-41c3-896f-97740d708425")] PKCommand,
            [ID(2), Description("PICkit: Auto Watch"), GUID("740711a1-894d-4bf3-a4d2-3b2e1fc1c6f0")] PKAutoWatch,
            [ID(3), Description("PICkit: Easy"), GUID("9a04eb48-48d6-4eb0-9780-359aaf22e40a")] PKEasy,
            [ID(4), Description("PICkit: Gang"), GUID("9a5a1900-d119-425e-bd52-f2485573ab39")] PKGang,
            [Internal, Description("PICkit Deck Test"), GUID("30fc9d45-ffaa-41cb-b89a-fa44ed3469a5")] PKDeckTest,
        }
    }
}
