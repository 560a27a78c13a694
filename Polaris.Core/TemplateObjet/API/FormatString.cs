using System.Globalization;
using System.Linq;

namespace TemplateObjet.API
{
    // Mises en forme et tests de chaînes.
    public static class FormatString
    {
        public static string Replace(string texte, char[] caracteres, char remplacement)
        {
            if (texte == null)
                return null;
            char[] r = texte.ToCharArray();
            for (int i = 0; i < r.Length; i++)
                if (caracteres.Contains(r[i]))
                    r[i] = remplacement;
            return new string(r);
        }

        // Entier (signe accepté).
        public static bool IsNumeric(string texte)
        {
            if (string.IsNullOrEmpty(texte))
                return false;
            string t = texte[0] == '-' || texte[0] == '+' ? texte.Substring(1) : texte;
            return t.Length > 0 && t.All(char.IsDigit);
        }

        // Nombre décimal, avec un point ou une virgule.
        public static bool IsDecimal(string texte)
        {
            decimal d;
            return texte != null && decimal.TryParse(texte.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        // Code barre pour l'affichage : sans blancs, un EAN-13 groupé « 1 234567 890128 ».
        public static string FormatageCodeBarre(string code)
        {
            code = (code ?? "").Trim();
            if (code.Length == 13 && code.All(char.IsDigit))
                return code.Substring(0, 1) + " " + code.Substring(1, 6) + " " + code.Substring(7);
            return code;
        }

        // Libellé : sans blancs autour, première lettre en majuscule.
        public static string Style(string texte)
        {
            texte = (texte ?? "").Trim();
            return texte.Length == 0 ? "" : char.ToUpper(texte[0]) + texte.Substring(1);
        }

        // Les parties non vides, séparées par un espace.
        public static string SansChaineVide(string[] parties)
        {
            return string.Join(" ", parties.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        // Texte pour une requête SQL entre apostrophes.
        public static string SqlEscape(string texte)
        {
            return (texte ?? "").Replace("'", "''");
        }

        public static bool IsMail(string texte)
        {
            return texte != null && System.Text.RegularExpressions.Regex.IsMatch(texte.Trim(), @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
        }

        // Prénom : chaque partie (espaces, tirets) en capitale puis minuscules.
        public static string StylePrenom(string texte)
        {
            return System.Text.RegularExpressions.Regex.Replace((texte ?? "").Trim().ToLower(), @"(^|[\s\-])(\w)", m => m.Groups[1].Value + m.Groups[2].Value.ToUpper());
        }

        public static string Liste(string separateur, System.Collections.IEnumerable valeurs)
        {
            return string.Join(separateur, valeurs.Cast<object>());
        }

        // Lignes d'un texte (fins de ligne \r\n, \n ou \r) ; aucune pour null.
        public static string[] TransformIntoLines(string texte)
        {
            return texte == null ? new string[0] : texte.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }
    }
}
