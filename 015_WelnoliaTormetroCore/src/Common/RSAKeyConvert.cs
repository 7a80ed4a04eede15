/*
 * Converts a Base64 DER (X.509 SubjectPublicKeyInfo) RSA public key into the RSAKeyValue XML that
 * .NET RSA classes load. BouncyCastle parses the key, and the modulus and exponent are written as
 * unsigned big-endian Base64.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     Java 格式(X.509 SubjectPublicKeyInfo, Base64)公钥转 .NET XML 公钥
    /// </summary>
    internal static class RSAKeyConvert
    {
        public static string RSAPublicKeyJava2DotNet(string publicKey)
        {
            // Bad Base64 throws FormatException, and a non-RSA key fails the cast.
            var key = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                Convert.ToBase64String(key.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(key.Exponent.ToByteArrayUnsigned()));
        }
    }
}
