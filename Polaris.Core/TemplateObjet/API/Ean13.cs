using System;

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
    }
}
