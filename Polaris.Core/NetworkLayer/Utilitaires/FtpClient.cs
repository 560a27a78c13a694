/*
 * Performs FTP operations on the folder named by URL. Each operation is its own FtpWebRequest,
 * built by _Request and run by _Execute, which reads the whole reply as text. GetFileList filters
 * a name listing with a wildcard mask. Upload copies a local file block by block and raises
 * UploadProgress after each block; with TmpCSV it uploads under a temporary name and then renames
 * the file. URL must be set before any call, and Close has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
    // Client FTP (ftp:// ou ftps:// pour FTP sur TLS) sur FtpWebRequest, dans le dossier de URL.
    public class FtpClient
    {
        public delegate void UploadProgressEventHandler(FtpClient Client, UploadProgressEventArgs Args);

        public class UploadProgressEventArgs : EventArgs
        {
            public string RemoteFileName;
            public int PercentProgress;
        }

        public event UploadProgressEventHandler UploadProgress;

        public VNWURL URL;
        public bool TmpCSV;         // dépose sous un nom temporaire puis renomme une fois le fichier complet
        public bool SansBuffer;     // écrit bloc par bloc sans mettre le fichier en mémoire
        private readonly IWebProxy _Proxy;

        public FtpClient(string Proxy)
        {
            _Proxy = string.IsNullOrEmpty(Proxy) ? null : new WebProxy(Proxy);
        }

        public string GetExtentionTmp()
        {
            return "tmp";
        }

        private FtpWebRequest _Request(string Fichier, string Methode)
        {
            // The folder always ends with one slash so the file name can be appended. An empty
            // file name targets the folder itself, as Login and GetFileList use. The scheme stays
            // ftp even for ftps, where TLS is switched on through EnableSsl instead, and a port of
            // 0 or less falls back to 21.
            string dossier = URL.Path.TrimEnd('/') + "/";
            UriBuilder ub = new UriBuilder("ftp", URL.Host, URL.Port > 0 ? URL.Port : 21, dossier + Fichier);
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(ub.Uri);
            req.Method = Methode;
            req.Proxy = _Proxy;
            req.EnableSsl = URL.Protocol.ToLower() == "ftps";
            // An empty user logs in as anonymous with the given password.
            req.Credentials = new NetworkCredential(URL.User == "" ? "anonymous" : URL.User, URL.Password);
            req.UseBinary = true;
            return req;
        }

        private string _Execute(ProgressTraitment pt, FtpWebRequest req)
        {
            pt?.CancelCheck();
            using (FtpWebResponse resp = (FtpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                return sr.ReadToEnd();
        }

        public void Login(ProgressTraitment pt)
        {
            // Asks for the working directory only to have the server accept the connection and
            // credentials; the reply text is discarded.
            _Execute(pt, _Request("", WebRequestMethods.Ftp.PrintWorkingDirectory));
        }

        public string[] GetFileList(ProgressTraitment pt, string Masque)
        {
            // The mask becomes an anchored regex where * matches any run of characters, ? matches
            // exactly one, and everything else matches literally. For example "*.csv" matches
            // "a.csv" but not "a.csv.tmp".
            Regex re = new Regex("^" + Regex.Escape(Masque).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            List<string> res = new List<string>();
            foreach (string ligne in _Execute(pt, _Request("", WebRequestMethods.Ftp.ListDirectory)).Split('\n'))
            {
                // Each listing line is trimmed of CR and spaces and reduced to its file name in
                // case it holds a path. Empty lines are skipped.
                string nom = Path.GetFileName(ligne.Trim('\r', ' '));
                if (nom != "" && re.IsMatch(nom))
                    res.Add(nom);
            }
            return res.ToArray();
        }

        public void DeleteRemoteFile(ProgressTraitment pt, string Fichier)
        {
            _Execute(pt, _Request(Fichier, WebRequestMethods.Ftp.DeleteFile));
        }

        public void Upload(ProgressTraitment pt, string Local, string Distant)
        {
            // With TmpCSV the file is sent as Distant plus ".tmp" and renamed to Distant only
            // after the transfer completes.
            string cible = TmpCSV ? Distant + "." + GetExtentionTmp() : Distant;
            FtpWebRequest req = _Request(cible, WebRequestMethods.Ftp.UploadFile);
            // Without SansBuffer the whole file is read into memory first and sent from a
            // MemoryStream, while the FileStream still supplies ContentLength. With SansBuffer it
            // is read from disk block by block.
            byte[] data = SansBuffer ? null : File.ReadAllBytes(Local);
            using (FileStream fs = File.OpenRead(Local))
            {
                // total is at least 1 so an empty file cannot divide by zero. Example: a
                // 153600-byte file sent in 65536-byte blocks reports 42, 85 and then 100 percent.
                long total = Math.Max(1, fs.Length), envoye = 0;
                req.ContentLength = fs.Length;
                using (Stream s = req.GetRequestStream())
                {
                    Stream source = data != null ? (Stream)new MemoryStream(data) : fs;
                    byte[] buf = new byte[64 * 1024];
                    int n;
                    while ((n = source.Read(buf, 0, buf.Length)) > 0)
                    {
                        // Cancellation is checked before each block is written.
                        pt?.CancelCheck();
                        s.Write(buf, 0, n);
                        envoye += n;
                        UploadProgress?.Invoke(this, new UploadProgressEventArgs { RemoteFileName = Distant, PercentProgress = (int)(envoye * 100 / total) });
                    }
                }
            }
            // Reading the response here finishes the upload; only after that is the rename sent,
            // as a separate request.
            _Execute(pt, req);
            if (TmpCSV)
            {
                FtpWebRequest ren = _Request(cible, WebRequestMethods.Ftp.Rename);
                ren.RenameTo = Distant;
                _Execute(pt, ren);
            }
        }

        // FtpWebRequest ouvre une connexion par commande : rien ne reste ouvert.
        public void Close()
        {
        }
    }
}
