/*
 * Builds a SHA-1 token from a shared secret and a list of parameters, and checks a given token
 * against it. Generate joins the secret and each parameter with colons, hashes the UTF-8 bytes and
 * writes the digest as lowercase hex. Verify regenerates the token and compares it without
 * stopping at the first mismatch.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalvaRa.Utils {
    public static class ParameterHash {

        public static string Generate(string sharedSecret, params string[] parameters) {
            var sb = new StringBuilder();
            sb.Append( sharedSecret );
            // For example, secret "k" with parameters "a" and "b" hashes "k:a:b"; with no
            // parameters only the secret is hashed.
            foreach( string parameter in parameters ) {
                sb.Append( ":" );
                sb.Append( parameter );
            }
            return GetSha1String( sb.ToString( ) );
        }

        public static bool Verify(string authToken, string sharedSecret, params string[] parameters) {
            string gen = Generate( sharedSecret, parameters );
            return FixedTimeEquals( authToken, gen );
        }

        private static bool FixedTimeEquals(string given, string expected) {
            // Two nulls count as equal; a single null never matches.
            if( given == null || expected == null ) {
                return ( given == expected );
            }
            // Differing lengths make diff nonzero from the start. Each character difference is
            // then ORed in across the expected length, and a shorter given is padded with NUL.
            int diff = given.Length ^ expected.Length;
            for( int i = 0; i < expected.Length; i++ ) {
                char c = ( i < given.Length ) ? given[i] : '\0';
                diff |= c ^ expected[i];
            }
            return ( diff == 0 );
        }

        private static string GetHexString(byte[] data) {
            var sb = new StringBuilder();
            foreach( var b in data ) {
                sb.Append( b.ToString( "x2" ) );
            }
            return sb.ToString( );
        }

        private static byte[] GetSha1Bytes(byte[] data) {
            var sha1 = new SHA1Managed();
            return sha1.ComputeHash( data );
        }

        private static byte[] GetSha1Bytes(string data) {
            return GetSha1Bytes( System.Text.Encoding.UTF8.GetBytes( data ) );
        }

        private static string GetSha1String(byte[] data) {
            return GetHexString( GetSha1Bytes( data ) );
        }

        private static string GetSha1String(string data) {
            return GetSha1String( System.Text.Encoding.UTF8.GetBytes( data ) );
        }
    }
}
