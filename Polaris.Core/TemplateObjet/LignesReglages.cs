/*
 * Turns settings files and command-line pairs into a lazy sequence of lowercase keys with trimmed
 * values. Every argument without "=" is read as a file before any argument pair is added, so a
 * duplicate key given on the command line comes after the file's one. A caller that keeps the last
 * value for each key therefore lets arguments win.
 */
using System.Collections.Generic;
using System.IO;

namespace TemplateObjet
{
    // Réglages d'un programme : lignes «clé=valeur» des fichiers donnés (# = commentaire), puis arguments «clé=valeur» qui les remplacent.
    public static class LignesReglages
    {
        public static IEnumerable<KeyValuePair<string, string>> Lire(string[] args)
        {
            List<string> lignes = new List<string>();
            foreach (string a in args)
                if (!a.Contains("="))
                    lignes.AddRange(File.ReadAllLines(a));
            foreach (string a in args)
                if (a.Contains("="))
                    lignes.Add(a);
            foreach (string brute in lignes)
            {
                string l = brute.Trim();
                int eq = l.IndexOf('=');
                if (l == "" || l.StartsWith("#") || eq < 0)
                    continue;
                // Splits at the first "=" only, so "url=a=b" gives key "url" and value "a=b";
                // lower-casing makes keys case-insensitive.
                yield return new KeyValuePair<string, string>(l.Substring(0, eq).Trim().ToLowerInvariant(), l.Substring(eq + 1).Trim());
            }
        }
    }
}
