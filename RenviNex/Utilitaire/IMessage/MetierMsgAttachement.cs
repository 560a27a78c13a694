/*
 * Holds one message attachment. Its data comes from a file path, an open stream, a byte array, a
 * database attachment number, or an image re-encoded into memory. The factory methods set the data
 * source and Size. Finished closes the stream and deletes the source file when DeleteAfterSend is
 * set, along with any temporary file. The finalizer also calls Finished, so this clean-up also
 * runs when the object is collected.
 */
using logger;
using System;
using System.IO;
using System.Xml.Serialization;

namespace RenviNex.Utilitaire.IMessage
{
    /// <summary>
    /// Encapsule les données de la pièce jointe
    /// </summary>
    public class MetierMsgAttachement
    {
        public const int ImgRecommendedSize = 1024;

        /// <summary>
        /// Finished may already have been called. A second pass finds the stream null and repeats
        /// only the file-existence checks before any delete.
        /// </summary>
        ~MetierMsgAttachement()
        {
            Finished();
        }

        /// <summary>
        /// Libére les ressources qui ont été allouées à l'envoi de la pièce jointe
        /// </summary>
        public void Finished()
        {
            // The nested finally blocks make sure file deletion is attempted, and the stream
            // reference is cleared, even when Close or Delete throws.
            if (AttachmentDataSource != null)
            {
                try
                {
                    AttachmentDataSource.Close();
                }
                finally
                {
                    try
                    {
                        if (DeleteAfterSend && File.Exists(AttachmentDataSourceFilename))
                            File.Delete(AttachmentDataSourceFilename);
                    }
                    finally
                    {
                        AttachmentDataSource = null;
                    }
                }
            }
            // Covers file-backed attachments that never opened a stream. For stream-backed ones
            // the filename is "", so nothing is deleted here.
            if (AttachmentDataSourceFilename != null && AttachmentDataSourceFilename != "")
                if (DeleteAfterSend && File.Exists(AttachmentDataSourceFilename))
                    File.Delete(AttachmentDataSourceFilename);
            if (AttachmentDataTmpFilename != "")
                if (File.Exists(AttachmentDataTmpFilename))
                    File.Delete(AttachmentDataTmpFilename);
        }

        /// <summary>
        /// Taille maximale d'une pièce jointe
        /// </summary>
        public const int MaxPJsSize = 16; //En Mo
        public const int MaxImageSize = 204800; 
        public string Name
        {
            get { return _Name; }
            // Invalid file-name characters are replaced with '_', so a name such as "a/b" becomes
            // "a_b".
            set { _Name = TemplateObjet.API.FormatString.Replace(value, Path.GetInvalidFileNameChars(), '_'); }
        }
        public string NoAttachment = "";
        string _Name = "";
        public string AttachmentDataSourceFilename = "";
        public string AttachmentDataTmpFilename = "";
        public int Size = 0;
        private MetierMsgAttachement() { }
        bool DeleteAfterSend;
        /// <summary>
        /// The file is opened only to read its length and is closed straight away. A missing file
        /// makes File.OpenRead throw. The name goes through the Name setter, so it is cleaned.
        /// </summary>
        public static MetierMsgAttachement CreateFromFile(string Filename, string AttachmentName, bool Delete)
        {
            MetierMsgAttachement nRes = new MetierMsgAttachement()
            {
                AttachmentDataSourceFilename = Filename,
                DeleteAfterSend = Delete,
            };
            FileStream fsFile = File.OpenRead(Filename);

            nRes.Size = (int)fsFile.Length;
            fsFile.Close();
            nRes.Name = AttachmentName;
            return nRes;
        }

        public static MetierMsgAttachement CreateFromFile(string Path)
        {
            MetierMsgAttachement nRes = new MetierMsgAttachement()
            {
                AttachmentDataSourceFilename = Path
            };
            FileStream fsFile = File.OpenRead(Path);
            nRes.Size = (int)fsFile.Length;
            fsFile.Close();
            nRes.DeleteAfterSend = false;
            // Sets _Name directly, which skips the Name setter's character replacement. The name
            // is the file name without its extension, e.g. "C:\x\report.pdf" gives "report".
            nRes._Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            return nRes;
        }


        /// <summary>
        /// The bytes are wrapped in a MemoryStream, so no file is involved and Finished only closes
        /// that stream.
        /// </summary>
        public static MetierMsgAttachement CreateFromBytes(byte[] Bytes, string AttachmentName)
        {
            return CreateFromStream(new System.IO.MemoryStream(Bytes), AttachmentName); 
        }
        public static MetierMsgAttachement CreateFromStream(System.IO.Stream Stream, string AttachmentName)
        {
            return new MetierMsgAttachement()
            {
                AttachmentDataSource = Stream,
                Size = (int)Stream.Length,
                Name = AttachmentName
            };
        }

        /// <summary>
        /// No data source is attached; the result only carries the database number, name and size.
        /// </summary>
        public static MetierMsgAttachement CreateFromDatabase(string No_Attachment, string Name, int Size)
        {
            return new MetierMsgAttachement()
            {
                NoAttachment = No_Attachment,
                Name = Name,
                Size = Size
            };
        }
        /// <summary>
        /// Crée un objet MetierMsgAttachement à partir d'un fichier image, en redimensionnant l'image si besoin.
        /// </summary>
        /// <param name="Filename">Fichier de l'image.</param>
        /// <param name="AttachmentName">Nom de la pièce jointe.</param>
        /// <param name="Delete">Doit-on supprimer le fichier image une fois le modifs faites.</param>
        /// <param name="Resized">si vrai, le fichier a été redimensionnée avant usage.</param>
        /// <returns></returns>
        public static MetierMsgAttachement CreateFromImage(string Filename, string AttachmentName, bool Delete, out bool Resized)
        {
            // Any failure to load the file as an image sends it through the plain CreateFromFile
            // path instead.
            Resized = false;

            System.Drawing.Image bmpOldImage = null;
            try
            {
                bmpOldImage = System.Drawing.Image.FromFile(Filename);
            }
            catch (Exception) { }

            if (bmpOldImage != null)
            {
                System.Drawing.Image bmpNewImage = null;
                // When either side exceeds ImgRecommendedSize, e.g. 2000x800, RetailImg receives
                // the limit of 1024 and Resized is set.
                if (bmpOldImage.Size.Width > ImgRecommendedSize ||
                    bmpOldImage.Size.Height > ImgRecommendedSize ||
                    System.IO.Path.GetExtension(Filename) == "bmp")
                {
                    Resized = true;
                    bmpNewImage = LoadResources.LoadPack.RetailImg(bmpOldImage, ImgRecommendedSize);
                }
                else
                {
                    bmpNewImage = bmpOldImage;
                }

                // The image is always re-saved in its original format, even when it was not
                // resized. The stream is rewound so readers start at byte 0.
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                LoadResources.LoadPack.HiResSaveImg(bmpNewImage, bmpOldImage.RawFormat, mStream, null);
                mStream.Seek(0, System.IO.SeekOrigin.Begin);


                // 16 * 1024 * 1024 = 16777216 bytes, matching MaxPJsSize megabytes; a larger image
                // throws instead of producing an attachment.
                if (mStream.Length > 16 * 1024 * 1024) //si plus de 16 Mo on rejette.
                {
                    throw new UEG_Exception(33554597, MaxPJsSize);
                }
                else
                {
                    MetierMsgAttachement nRes = new MetierMsgAttachement();
                    nRes.DeleteAfterSend = Delete;
                    nRes.AttachmentDataSource = mStream;
                    nRes.Name = AttachmentName;
                    nRes.Size = (int)mStream.Length;
                    bmpOldImage.Dispose();
                    return nRes;
                }
            }
            else
            {
                return CreateFromFile(Filename, AttachmentName, Delete);
            }
        }


        /// <summary>
        /// Owned by the attachment: Finished closes it and sets it to null.
        /// </summary>
        public System.IO.Stream AttachmentDataSource;
    }
}
