using System;
using System.Collections.Generic;
using System.Globalization;

namespace TemplateObjet
{
    // Texte décliné par langue (code à deux lettres) ; une langue sans texte rend le texte par défaut.
    [Serializable]
    public class LocalizableString
    {
        private readonly Dictionary<string, string> _Textes = new Dictionary<string, string>();

        public string Defaut;

        public LocalizableString(string defaut = "")
        {
            Defaut = defaut;
        }

        public string this[CultureInfo culture]
        {
            get
            {
                string t;
                return _Textes.TryGetValue(culture.TwoLetterISOLanguageName, out t) ? t : Defaut;
            }
            set { _Textes[culture.TwoLetterISOLanguageName] = value; }
        }
    }
}
