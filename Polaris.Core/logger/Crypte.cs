/*
 * Signer and Verifier turn UTF-8 text into a SHA-256 hash and pass it to SignerHash or
 * VerifierHash, which take _Sync before asking Cle for the key. Cle loads or creates the key once
 * and keeps it in static fields, shared by every caller. BaseMd5 does not use the key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace logger
{
    // Signature NF525 : SHA-256 signé RSA (PKCS#1) par la paire de clés de l'installation, créée au premier usage
    // dans DossierCles (nf525.key privée, nf525.pub publique). Aucune clé n'est livrée avec le programme.
    public static class Crypte
    {
        public static string DossierCles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Polaris", "nf525");

        private static readonly object _Sync = new object();

        private static RSACryptoServiceProvider _Rsa;
        private static string _RsaDossier;
        private static bool _RsaPrivee;

        // Clé de l'installation (appel sous _Sync) ; la paire est créée si une signature la demande et qu'il n'y en a pas.
        private static RSACryptoServiceProvider Cle(bool privee)
        {
            // The cached key is reused only for the same DossierCles, and only if it holds the
            // private part or the caller just verifies. Signing after a verification that loaded
            // only nf525.pub reloads from disk.
            if (_Rsa != null && _RsaDossier == DossierCles && (_RsaPrivee || !privee))
                return _Rsa;
            string fPrivee = Path.Combine(DossierCles, "nf525.key"), fPublique = Path.Combine(DossierCles, "nf525.pub");
            RSACryptoServiceProvider rsa;
            // The private file wins even for verification. nf525.pub is read only when verifying
            // and no nf525.key exists.
            if (File.Exists(fPrivee) || (!privee && File.Exists(fPublique)))
            {
                rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
                rsa.FromXmlString(File.ReadAllText(File.Exists(fPrivee) ? fPrivee : fPublique));
            }
            else if (privee && !File.Exists(fPublique))
            {
                // PersistKeyInCsp false keeps the 2048-bit pair out of the system key container,
                // so the XML files are its only copy.
                rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
                Directory.CreateDirectory(DossierCles);
                File.WriteAllText(fPrivee, rsa.ToXmlString(true));
                File.WriteAllText(fPublique, rsa.ToXmlString(false));
            }
            else
                throw new CryptographicException("Aucune clé NF525 dans " + DossierCles);
            _Rsa = rsa;
            _RsaDossier = DossierCles;
            // Recorded from the loaded key itself, so a key read from nf525.pub never satisfies a
            // later request to sign.
            _RsaPrivee = !rsa.PublicOnly;
            return rsa;
        }

        public static HashAlgorithm CreerAlgorithmeDeHash()
        {
            return SHA256.Create();
        }

        public static string SignerHash(byte[] hash)
        {
            lock (_Sync)
                return Convert.ToBase64String(Cle(true).SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public static bool VerifierHash(byte[] hash, string signature)
        {
            byte[] sign;
            try
            {
                // A signature that is not valid Base64 gives false rather than an exception.
                // Surrounding blanks are ignored.
                sign = Convert.FromBase64String(signature.Trim());
            }
            catch (FormatException)
            {
                return false;
            }
            lock (_Sync)
                return Cle(false).VerifyHash(hash, sign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private static byte[] Hash(string donnees)
        {
            using (HashAlgorithm h = CreerAlgorithmeDeHash())
                return h.ComputeHash(Encoding.UTF8.GetBytes(donnees));
        }

        public static string Signer(string donnees)
        {
            return SignerHash(Hash(donnees));
        }

        public static bool Verifier(string donnees, string signature)
        {
            return VerifierHash(Hash(donnees), signature);
        }

        // Empreinte MD5 en hexadécimal minuscule (comme md5() de PostgreSQL).
        public static string BaseMd5(string donnees)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                // "x2" writes each byte as two lowercase hex digits, so the result is always 32
                // characters. Null input hashes like "".
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(donnees ?? "")))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
