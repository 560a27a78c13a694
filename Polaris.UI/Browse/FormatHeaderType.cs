using System.Linq;

namespace Browse
{
    // Mise en forme imposée d'une colonne : telle quelle, numéro, téléphone (par paires de chiffres), magasin.
    public enum FormatHeaderType
    {
        aucun,
        Numero,
        Telephone,
        Magasin,
    }

    public static class AutoFormat
    {
        public static void ForceFormat(BrowseColumnHeader Colonne, FormatHeaderType Type, string[] Alias)
        {
            Colonne.ForceFormat(Type, Alias.FirstOrDefault() ?? "");
        }
    }
}
