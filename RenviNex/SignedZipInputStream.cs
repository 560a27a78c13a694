/*
 * Reads a zip archive and checks it against a signed manifest entry named signature.txt.
 * VerifierArchive walks the entries once: each ordinary entry is hashed on its own and also fed
 * into a running hash of all ordinary entries, while manifest lines attach expected signatures to
 * entry names, a one-field line giving the whole-archive signature under the key "*". The results
 * sit in _Integrites, which EstCeQueFichierIntegre and ObtientIntegrites read, so VerifierArchive
 * must run first.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Security.Cryptography;
using logger;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace RenviNex
{
    public class SignedZipInputStream : ZipInputStream
    {
        public SignedZipInputStream(Stream inputStream)
            : base(inputStream)
        {
        }
        /// <summary>
        /// Maps entry names, plus "*" for the whole archive, to the computed hash and the expected
        /// signature; null until VerifierArchive runs.
        /// </summary>
        private Dictionary<string, SignInfo> _Integrites;
        private class SignInfo
        {
            public bool Correct
            {
                get
                {
                    // A name is intact only if it was both seen in the archive and listed in the
                    // manifest: a listed name with no entry lacks Hash, an unlisted entry lacks
                    // Signature, and both give false. The check is redone on every read.
                    if (this.Hash == null || this.Signature == null || this.Signature.Length < 19 || this.Hash.Length == 0) return false;
                    return Crypte.VerifierHash(this.Hash, Signature);
                }
            }

            public string Signature;
            public byte[] Hash;
        }
        private SignInfo GetOrCreateSignInfo(string fichier)
        {
            if (!_Integrites.ContainsKey(fichier))
            {
                SignInfo inf = new SignInfo();
                _Integrites.Add(fichier, inf);
                return inf;
            }
            return _Integrites[fichier];
        }
        public bool VerifierArchive(ProgressTraitment traitment)
        {
            _Integrites = new Dictionary<string, SignInfo>();
            var _AllHash = Crypte.CreerAlgorithmeDeHash();
            // The archive-wide hash needs no output, so it writes to Stream.Null; disposing this
            // stream at the end of the using finalizes _AllHash before its Hash is read.
            using (CryptoStream _AllHashStream = new CryptoStream(Stream.Null, _AllHash, CryptoStreamMode.Write))
            {

                ZipEntry Fichier = null;
                while ((Fichier = GetNextEntry()) != null)
                {
                    var _FileHash = Crypte.CreerAlgorithmeDeHash();
                    // The manifest is read through a NonClosingStream so disposing the reader
                    // leaves the zip stream open; every line but the last is rewritten, with the
                    // writer's line ending, into _FileHash, and the last line must be a signature
                    // over that hash.
                    if (Fichier.Name == "signature.txt")
                    {
                        //On conserve le Hash du dernier fichier sans qu'il soit lu par ZipInput
                        using (StreamWriter sw = new StreamWriter(new CryptoStream(Stream.Null, _FileHash, CryptoStreamMode.Write)))
                        using (StreamReader sr = new StreamReader(new NonClosingStream(this)))
                            while (!sr.EndOfStream)
                            {
                                string ligne = sr.ReadLine();
                                SignInfo inf;
                                if (sr.EndOfStream)
                                {
                                    // Closing the writer flushes the pending text and finalizes
                                    // _FileHash so its Hash can be read.
                                    sw.Close();
                                    if (!logger.Crypte.VerifierHash(_FileHash.Hash, ligne))
                                    {
                                        // A bad manifest signature clears every result, so later
                                        // queries report no file as intact.
                                        _Integrites = new Dictionary<string, SignInfo>();
                                        return false;
                                    }
                                    continue;
                                }
                                sw.WriteLine(ligne);
                                // "a.xml<TAB>sig" sets the expected signature of a.xml, while a
                                // line with no tab is the archive-wide signature.
                                var splited = ligne.Split('\t');
                                if (splited.Length == 1)
                                {
                                    inf = GetOrCreateSignInfo("*");
                                    inf.Signature = splited[0];
                                }
                                else
                                {
                                    inf = GetOrCreateSignInfo(splited[0]);
                                    inf.Signature = splited[1];
                                }
                            }
                        // The manifest itself is left out of the archive-wide hash.
                        continue;
                    }

                    // The entry's bytes pass through their own hash and then into the archive-wide
                    // one, so the overall hash depends on entry order; NonClosingStream keeps the
                    // archive-wide stream open when this one is disposed, which finalizes
                    // _FileHash.
                    using (CryptoStream cs = new CryptoStream(new NonClosingStream(_AllHashStream), _FileHash, CryptoStreamMode.Write))
                        traitment.Copy(this, cs);
                    SignInfo info = GetOrCreateSignInfo(Fichier.Name);
                    info.Hash = _FileHash.Hash;
                }
            }
            // With no manifest, "*" has no signature and the archive is reported as not intact.
            var sign = GetOrCreateSignInfo("*");
            sign.Hash = _AllHash.Hash;
            return sign.Correct;
        }
        /// <summary>
        /// Test si le fichier existe dans l'archive et que se dernier est integre au niveau de filtre
        /// </summary>
        /// <param name="fichier">Fichier a tester</param>
        public bool EstCeQueFichierIntegre(string fichier)
        {
            if (this._Integrites == null) throw new Exception("L'intégrité de l'archive n'a pas été vérifié !");
            if (!this._Integrites.ContainsKey(fichier)) return false;
            return this._Integrites[fichier].Correct;
        }

        /// <summary>
        /// Returns names whose result equals fichiersIntegres, so false lists the failures; "*"
        /// takes part like any entry.
        /// </summary>
        public List<string> ObtientIntegrites(bool fichiersIntegres = true)
        {
            if (this._Integrites == null) throw new Exception("L'intégrité de l'archive n'a pas été vérifié !");
            var fichiers = new List<string>();

            foreach (var fichier in _Integrites)
                if (fichiersIntegres == fichier.Value.Correct)
                    fichiers.Add(fichier.Key);
            return fichiers;
        }
    }
}
