using System;
using logger;

namespace TemplateObjet.API
{
    // Lien HTML vers le fichier du jour où un journal écrit ses lignes.
    public static class SUlogInfo
    {
        public static string GetLien(ULog Journal)
        {
            string fichier = Journal.LogSystem.FileName(DateTime.UtcNow, Journal.LogSystem.NUR);
            return string.Format("<a href=\"{0}\">{1} ({2})</a>", new Uri(fichier).AbsoluteUri,
                System.Net.WebUtility.HtmlEncode(Journal.Name), Journal.CtxLogId);
        }
    }
}
