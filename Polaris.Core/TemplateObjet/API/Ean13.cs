using System;
using System.Linq;

namespace TemplateObjet.API
{
    // Clé de contrôle GS1 (EAN-13, EAN-8...).
    public static class Ean13
    {
        // Rend le code suivi de sa clé : poids 3 puis 1 en partant du chiffre le plus à droite.
        public static string CalculEan(string code)
        {
            int somme = 0;
            for (int i = 0; i < code.Length; i++)
            {
                int c = code[code.Length - 1 - i] - '0';
                if (c < 0 || c > 9)
                    throw new FormatException("Code EAN non numérique : " + code);
                somme += i % 2 == 0 ? 3 * c : c;
            }
            return code + ((10 - somme % 10) % 10);
        }

        // Code barres à lire : EAN-13 en 1-6-6 chiffres, EAN-8 en 4-4, les autres tels quels.
        public static string FormatEan(string code)
        {
            code = (code ?? "").Trim();
            if (code.Length == 13 && code.All(char.IsDigit))
                return code.Substring(0, 1) + " " + code.Substring(1, 6) + " " + code.Substring(7);
            if (code.Length == 8 && code.All(char.IsDigit))
                return code.Substring(0, 4) + " " + code.Substring(4);
            return code;
        }
    }
}
