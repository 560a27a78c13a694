/*
 * Hashes the bytes with SHA-1 and writes each of the 20 hash bytes as two lowercase hex digits, 40
 * characters in all.
 */
using System.Security.Cryptography;
using System.Text;

namespace IOLicence
{
    // Empreinte SHA-1 en hexadécimal minuscule.
    public static class Sha1Hash
    {
        public static string HexaHash(byte[] Donnees)
        {
            StringBuilder sb = new StringBuilder(40);
            using (SHA1 sha = SHA1.Create())
            {
                foreach (byte b in sha.ComputeHash(Donnees))
                    sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
