/*
 * Static helpers: product name and version from the entry assembly, culture-aware formatting
 * through StringFormat, duration text, and drawing, shrinking and saving images. Each image method
 * that returns an Image returns a new one, which the caller must dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace LoadResources
{
    // Textes, culture, identité du produit et outils d'image. Les textes sont en français et il n'existe pas de
    // table de traduction : Translate rend le texte tel quel.
    public static class LoadPack
    {
        /// <summary>
        /// Read at each StringFormat call, so changing it affects later formatting only.
        /// </summary>
        public static CultureInfo CurrentCulture = CultureInfo.CurrentCulture;

        // Langues dont la base porte les libellés ; le français est la langue des colonnes sans suffixe.
        public static readonly CultureInfo[] NeutralCultures = { CultureInfo.GetCultureInfo("fr") };

        private static Assembly Produit => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string ProductName
        {
            get
            {
                AssemblyProductAttribute a = Produit.GetCustomAttribute<AssemblyProductAttribute>();
                // An empty Product attribute falls back to the assembly's simple name.
                return a != null && a.Product != "" ? a.Product : Produit.GetName().Name;
            }
        }

        public static Version ProductVersion => Produit.GetName().Version;

        public static string ProductVersionToString()
        {
            return ProductVersion.ToString();
        }

        public static string Translate(string texte)
        {
            return texte;
        }

        public static string StringFormat(string fmt, params object[] args)
        {
            // Without arguments the text is returned unparsed, so braces in it are kept; with
            // arguments, a bad placeholder throws FormatException.
            return args == null || args.Length == 0 ? Translate(fmt) : string.Format(CurrentCulture, Translate(fmt), args);
        }

        /// <summary>
        /// Examples: 45.25 s gives "45.3 s", with the decimal separator from CurrentCulture; 125 s
        /// gives "2 min 5 s"; 26 h 5 min gives "26 h 5 min", because whole hours come from
        /// TotalHours.
        /// </summary>
        public static string FormatDuration(TimeSpan duree)
        {
            if (duree.TotalMinutes < 1)
                return StringFormat("{0:0.#} s", duree.TotalSeconds);
            if (duree.TotalHours < 1)
                return StringFormat("{0} min {1} s", duree.Minutes, duree.Seconds);
            return StringFormat("{0} h {1} min", (int)duree.TotalHours, duree.Minutes);
        }

        // Image réduite pour tenir dans un carré de taille côté, proportions gardées.
        // Icône du pack (absent ici) : pastille 32x32 de couleur tirée du nom, avec son initiale.
        public static Image Images(string Nom)
        {
            // Each colour channel takes 7 bits of the name's hash plus an offset, so red lies in
            // 60–187, green in 90–217 and blue in 120–247. String hashes may differ between
            // processes, so the colour is stable only within one run. An empty name draws the disc
            // with no letter.
            Bitmap b = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(b))
            using (Brush fond = new SolidBrush(Color.FromArgb(255, 60 + (Nom.GetHashCode() & 0x7F), 90 + ((Nom.GetHashCode() >> 8) & 0x7F), 120 + ((Nom.GetHashCode() >> 16) & 0x7F))))
            using (Font f = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(fond, 1, 1, 30, 30);
                g.DrawString(Nom.Substring(0, Math.Min(1, Nom.Length)), f, Brushes.White, new RectangleF(0, 0, 32, 32), new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            }
            return b;
        }

        public static Image RetailImg(Image image, int taille)
        {
            // The scale is capped at 1, so images are never enlarged: 400×200 into 100 gives r =
            // 0.25 and 100×50, while 50×20 stays 50×20. Each side is at least 1 pixel.
            double r = Math.Min(1.0, Math.Min((double)taille / image.Width, (double)taille / image.Height));
            Bitmap b = new Bitmap(Math.Max(1, (int)(image.Width * r)), Math.Max(1, (int)(image.Height * r)));
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(image, 0, 0, b.Width, b.Height);
            }
            return b;
        }

        // Enregistre l'image dans le format demandé (qualité JPEG 95 par défaut).
        public static void HiResSaveImg(Image image, ImageFormat format, Stream flux, EncoderParameters parametres)
        {
            // A format with no installed encoder is saved as PNG instead.
            ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == format.Guid);
            if (codec == null)
            {
                image.Save(flux, ImageFormat.Png);
                return;
            }
            // Quality 95 is added only for JPEG, and only when no parameters are given.
            if (parametres == null && format.Guid == ImageFormat.Jpeg.Guid)
            {
                parametres = new EncoderParameters(1);
                parametres.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
            }
            image.Save(flux, codec, parametres);
        }
    }
}
