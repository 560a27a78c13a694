/*
 * Image helpers: one shrinks an image file to fit a box and writes it out in the source's format,
 * the other maps a MIME content type to a file extension.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EmbeddedHttpServer.Core
{
    public static class HttpResource
    {
        // Réduit l'image Source pour qu'elle tienne dans Taille (proportions gardées, jamais agrandie) et l'écrit dans Destination, au format de la source.
        public static void BuildThumbnail(string Source, string Destination, Size Taille)
        {
            using (Image img = Image.FromFile(Source))
            {
                // The smaller ratio fits both sides; capping at 1 keeps small images unchanged.
                // For example, 800x600 into 200x200 gives min(0.25, 0.333) = 0.25, so the result
                // is 200x150.
                double ratio = Math.Min(1.0, Math.Min((double)Taille.Width / img.Width, (double)Taille.Height / img.Height));
                // Keeps at least one pixel when a very thin image rounds a side down to zero.
                int w = Math.Max(1, (int)Math.Round(img.Width * ratio)), h = Math.Max(1, (int)Math.Round(img.Height * ratio));
                using (Bitmap bmp = new Bitmap(w, h))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, 0, 0, w, h);
                    }
                    // An in-memory bitmap format has no file encoder, so it is written as PNG.
                    bmp.Save(Destination, img.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : img.RawFormat);
                }
            }
        }

        public static string GetExtensionFromContentType(string ContentType)
        {
            // Drops parameters after ';' such as charset and ignores case; null or unknown types
            // give "bin".
            switch ((ContentType ?? "").Split(';')[0].Trim().ToLowerInvariant())
            {
                case "image/jpeg": case "image/jpg": return "jpg";
                case "image/png": return "png";
                case "image/gif": return "gif";
                case "image/bmp": return "bmp";
                case "image/webp": return "webp";
                default: return "bin";
            }
        }
    }
}
