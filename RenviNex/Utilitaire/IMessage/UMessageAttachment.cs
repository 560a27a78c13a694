/*
 * Describes a message attachment backed by a file on disk. It carries a name cleaned of invalid
 * file-name characters, a MIME type, and flags for zipping, deletion after sending and whether the
 * name came from the path. Streams and log extracts are first written to temporary files; streams
 * then go through CreateFromFile, while log extracts are built directly. Both are marked for
 * deletion after sending. Size is measured from the file on first read.
 */
using LoadResources;
using logger;
using System;
using System.IO;

namespace RenviNex.Utilitaire.IMessage
{
    public class UMessageAttachment
    {
        public bool IsZippable { get; set; }
        public string Name
        {
            get { return _Name; }
            set { _Name = TemplateObjet.API.FormatString.Replace(value, System.IO.Path.GetInvalidFileNameChars(), '_'); }
        }
        public string ContentType
        {
            get { return _ContentType; }
            set { _ContentType = value; }
        }
        public string DataFilename
        {
            get { return _DataFilename; }
            set { _DataFilename = value; }
        }
        public long Size
        {
            get
            {
                // -1 means the size has not been measured yet. The first read opens DataFilename
                // and caches its length, so later changes to the file are not seen. A missing file
                // throws.
                if (_Size < 0)
                {
                    using (Stream sFile = File.Open(DataFilename, FileMode.Open, FileAccess.Read))
                    {
                        _Size = sFile.Length;
                    }
                }
                return _Size;
            }
        }

        public bool DeleteAfterSent
        {
            get
            {
                return _DeleteAfterSent;
            }
        }

        public bool AutoName
        {
            get
            {
                return _AutoName;
            }
        }

        private string _Name = "";
        private string _ContentType = "";
        private string _DataFilename = "";
        private long _Size = -1;
        private bool _DeleteAfterSent = false;
        private bool    _AutoName       = false;

        public UMessageAttachment ()
        {
            IsZippable = true;
        }

        /// <summary>
        /// The clone shares the same DataFilename. _Size is not copied, so the clone measures the
        /// file again. _AutoName is not copied either and starts as false.
        /// </summary>
        public UMessageAttachment Clone()
        {
            return new UMessageAttachment()
            {
                _Name = this._Name,
                _ContentType = this._ContentType,
                _DataFilename = this._DataFilename,
                _DeleteAfterSent = this._DeleteAfterSent,
                IsZippable=this.IsZippable
            };
        }


        /// <summary>
        /// The log's CtxLogId is passed as the log id, with no context id.
        /// </summary>
        public static UMessageAttachment CreateFromLog(ICancelable traitment, ULog log, string attachmentName = null)
        {
            return CreateFromLog(traitment, log.LogSystem, null, log.CtxLogId, attachmentName);
        }
        public static UMessageAttachment CreateFromLog(ICancelable traitment, ULogSystem logSystem, string fromCtxID = null, string fromLogID = null, string attachmentName=null)
        {
            // At least one of the two ids is required to select which log entries to extract.
            if (fromLogID == null && fromCtxID == null)
            {
                throw new ArgumentException("Il manque un argument fromLogID ou fromCtxID");
            }

            UMessageAttachment attach = new UMessageAttachment();
            attach.ContentType = "polaris/log-alias";
            if (attachmentName == null || attachmentName == "")
            {
                // The default name uses the pattern journal-{0}.log with the context id when one
                // is given, otherwise with the log id.
                if (fromCtxID != null)
                    attach.Name = LoadPack.StringFormat("journal-{0}.log", fromCtxID);
                else
                    attach.Name = LoadPack.StringFormat("journal-{0}.log", fromLogID);
                attach._AutoName = false;
            }
            else
            {
                attach.Name = attachmentName;
            }

            attach._DeleteAfterSent = true;
            // A fresh temporary file holds the extract, and _DeleteAfterSent marks it for removal
            // after sending.
            attach._DataFilename = Path.GetTempFileName();

            using (StreamWriter outputFile = File.CreateText(attach._DataFilename))
            {
                // Only entries from the last 24 hours (UtcNow minus one day up to UtcNow) for this
                // log system's NUR and the given ids are written. Each line holds the local date,
                // the time, the level description in brackets, then the line body.
                logSystem.OnLogFilesDo(traitment, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow, (ligne) =>
                {
                    DateTime lTime = ligne.Entry.Date.ToLocalTime();
                    outputFile.Write(lTime.ToShortDateString());
                    outputFile.Write(" ");
                    outputFile.Write(lTime.ToLongTimeString());
                    outputFile.Write(" [");
                    outputFile.Write(TemplateObjet.EnumDescription.ReturnDescription(ligne.Entry.Level));
                    outputFile.Write("] ");
                    outputFile.WriteLine(ligne.Entry.LineBody);
                }, new int[] { logSystem.NUR }, fromLogID, fromCtxID, true);
            }
            
            return attach;
        }

        public static UMessageAttachment CreateFromFile(string filename, string attachmentName = null, string contentType = null, bool deleteAfterSent = false)
        {
            UMessageAttachment nRes = new UMessageAttachment();
            if (attachmentName == null || attachmentName == "")
            {
                // With no attachment name, the full path becomes the name and the setter replaces
                // path characters. On Windows, "C:\tmp\a.pdf" becomes "C__tmp_a.pdf".
                nRes.Name = filename;
                nRes._AutoName = true;
            }
            else
            {
                nRes.Name = attachmentName;
            }
            nRes._ContentType = contentType;
            nRes._DeleteAfterSent = deleteAfterSent;
            // Detection reads Name, so the name must already be set; an empty content type is
            // treated like a missing one.
            if (nRes._ContentType == null || nRes._ContentType == "")
            {
                nRes._ContentType = nRes.AutodetectContentType();
            }
            nRes._DataFilename = filename;
            nRes.IsZippable = true;
            return nRes;
        }

        public string AutodetectContentType()
        {
            if (Name == "" || Name == null)
            {
                return "application/octet-stream"; // Unknown Mime type
            }

            // The extension runs from the last dot and is compared in lower case: "Rapport.PDF"
            // gives "application/pdf". A name with no dot, or an unlisted extension, gives
            // "application/octet-stream".
            int pt = Name.LastIndexOf('.');
            if (pt >= 0)
            {
                switch (Name.Substring(pt).ToLower())
                {
                    case ".pdf":
                        return "application/pdf";
                    case ".zip":
                        return "application/zip";
                    case ".csv":
                    case ".txt":
                    case ".text":
                        return "text/plain";
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    default:
                        return "application/octet-stream";
                }
            }

            return "application/octet-stream";
        }

        /// <summary>
        /// The source is copied from its current position into a temporary file, which is then
        /// marked for deletion after sending. The source stream itself is left open.
        /// </summary>
        public static UMessageAttachment CreateFromStream(Stream stream, string attachmentName, string contentType = null)
        {
            string TmpFileName = Path.GetTempFileName();
            using (System.IO.Stream fileStream = File.OpenWrite(TmpFileName))
            {
                stream.CopyTo(fileStream);
            }
            return CreateFromFile(TmpFileName, attachmentName, contentType, true);
        }
    }
}
