/*
 * Defines the fixed set of label sort criteria, each a SQL field name with a translated label.
 * Parse finds a criterion by its field name. Equality and hash code use only Champ, so two
 * instances for the same field are equal whatever their label. ToString returns the label, so list
 * controls display it.
 */
using System.Linq;

namespace EditionsSpec.Etiquettes
{
    // Critère de tri des étiquettes : son champ SQL et son libellé.
    public class SortEtiquettesAttribute
    {
        public readonly string Champ;
        public readonly string Libelle;

        public SortEtiquettesAttribute(string Champ, string Libelle)
        {
            this.Champ = Champ;
            this.Libelle = Libelle;
        }

        // Les critères proposés, dans l'ordre de tri par défaut.
        public static SortEtiquettesAttribute[] TriNormal()
        {
            // Builds new instances and translations on every call, including every call to Parse.
            return new[]
            {
                new SortEtiquettesAttribute("magasin", LoadResources.LoadPack.Translate("Magasin")),
                new SortEtiquettesAttribute("rayon", LoadResources.LoadPack.Translate("Rayon")),
                new SortEtiquettesAttribute("famille", LoadResources.LoadPack.Translate("Famille")),
                new SortEtiquettesAttribute("marque", LoadResources.LoadPack.Translate("Marque")),
                new SortEtiquettesAttribute("modele", LoadResources.LoadPack.Translate("Modèle")),
                new SortEtiquettesAttribute("taille", LoadResources.LoadPack.Translate("Taille")),
                new SortEtiquettesAttribute("prix", LoadResources.LoadPack.Translate("Prix"))
            };
        }

        public static SortEtiquettesAttribute Parse(string Champ)
        {
            // Exact, case-sensitive match; an unknown field gives null.
            return TriNormal().FirstOrDefault(t => t.Champ == Champ);
        }

        public override bool Equals(object obj)
        {
            // Libelle is ignored, so criteria match across languages.
            return obj is SortEtiquettesAttribute && ((SortEtiquettesAttribute)obj).Champ == Champ;
        }

        public override int GetHashCode()
        {
            return Champ.GetHashCode();
        }

        public override string ToString()
        {
            return Libelle;
        }
    }
}
