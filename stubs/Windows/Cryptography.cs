// Stand-in for the Windows device APIs (Windows.Security.Cryptography and .Core), which Mono doesn't have.
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8 }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return new Buffer(global::System.Text.Encoding.UTF8.GetBytes(value));
        }

        public static string EncodeToHexString(IBuffer buffer)
        {
            return global::System.BitConverter.ToString(((Buffer)buffer).Bytes).Replace("-", "").ToLowerInvariant();
        }

        public static IBuffer GenerateRandom(uint length)
        {
            byte[] bytes = new byte[length];
            using (var rng = new global::System.Security.Cryptography.RNGCryptoServiceProvider()) rng.GetBytes(bytes);
            return new Buffer(bytes);
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((Buffer)buffer).Bytes.Clone();
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Sha256 { get { return "SHA256"; } }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly string name;

        private HashAlgorithmProvider(string name) { this.name = name; }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm) { return new HashAlgorithmProvider(algorithm); }

        public IBuffer HashData(IBuffer data)
        {
            // Unlike Windows, which hashes any IBuffer, this accepts only the stub's own Buffer;
            // any other IBuffer fails the cast.
            using (var hash = global::System.Security.Cryptography.HashAlgorithm.Create(name)) return new Buffer(hash.ComputeHash(((Buffer)data).Bytes));
        }
    }
}
