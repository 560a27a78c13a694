/*
 * Writes files as zip entries into a destination stream through SharpZipLib's ZipOutputStream. The
 * zip stream is told not to own the destination, so finishing the archive leaves the destination
 * stream open for the caller.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace NetworkLayer.Utilitaires
{
    // Archive zip écrite dans un flux, chiffrée en AES-256 si Password est donné.
    public class ZipSecurizedArchive : IDisposable
    {
        private readonly ZipOutputStream _Zip;

        public ZipSecurizedArchive(Stream Destination)
        {
            _Zip = new ZipOutputStream(Destination) { IsStreamOwner = false };
        }

        public string Password
        {
            get { return _Zip.Password; }
            set { _Zip.Password = value; }
        }

        public void AddFile(string Fichier, string NomEntree)
        {
            ZipEntry entry = new ZipEntry(ZipEntry.CleanName(NomEntree)) { DateTime = File.GetLastWriteTime(Fichier) };
            // Password must be set before AddFile: only entries added while it is non-empty get
            // the AES-256 key size. Entry names are cleaned, and each entry is dated with the
            // file's last write time.
            if (!string.IsNullOrEmpty(Password))
                entry.AESKeySize = 256;
            _Zip.PutNextEntry(entry);
            using (FileStream fs = File.OpenRead(Fichier))
                fs.CopyTo(_Zip);
            _Zip.CloseEntry();
        }

        public void Close()
        {
            _Zip.Finish();
            _Zip.Close();
        }

        public void Dispose()
        {
            // Finishes the archive only if Close has not already done so, so calling both Close
            // and Dispose is allowed.
            if (!_Zip.IsFinished)
                Close();
        }
    }
}
