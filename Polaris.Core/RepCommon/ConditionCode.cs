// Conditions SQL sur la table code selon l'usage des codes-barres (colonne type).
using System.Collections.Generic;

namespace RepCommon
{
    /// <summary>
    /// Each method returns a condition on the type column of the code table behind the given alias,
    /// with the enum values written as integers, ready to append to a WHERE clause. The alias is
    /// inserted as is, so it must already be a valid SQL name.
    /// </summary>
    public static class ConditionCode
    {
        public static string RetourWhereArticle(string Alias)
        {
            // With alias "c" this gives "c.type IN(0, 1, 2)". INTERNE_UG shares value 0 with
            // Interne, so those codes match as well.
            return string.Format("{0}.type IN({1}, {2}, {3})", Alias, (int)TTypeDeCode.Interne, (int)TTypeDeCode.Gencod, (int)TTypeDeCode.INTERNE_FCOLOG);
        }

        public static string RetourWhereClient(string Alias)
        {
            // Customer cards only: with alias "c" this gives "c.type = 3".
            return string.Format("{0}.type = {1}", Alias, (int)TTypeDeCode.Carte);
        }

        public static string RetourWhereBon(string Alias)
        {
            return string.Format("{0}.type = {1}", Alias, (int)TTypeDeCode.Bon);
        }

        public static string RetourWhereVendeur(string Alias)
        {
            return string.Format("{0}.type = {1}", Alias, (int)TTypeDeCode.Vendeur);
        }
    }

    // Colonne qui porte le numéro interne d'un niveau de saisie (detplan, article, modele...).
    public static class TagNInterne
    {
        /// <summary>
        /// Each key is a single ElementDeSaisie flag. Aucun and combined flags have no entry.
        /// </summary>
        private static readonly Dictionary<ElementDeSaisie, string> Colonnes = new Dictionary<ElementDeSaisie, string>
        {
            { ElementDeSaisie.Magasin, "no_magasin" },
            { ElementDeSaisie.Rayon, "no_rayon" },
            { ElementDeSaisie.Famille, "no_famille" },
            { ElementDeSaisie.SousFamille, "no_sous_famille" },
            { ElementDeSaisie.Marque, "no_marque" },
            { ElementDeSaisie.Categorie1, "no_categorie1" },
            { ElementDeSaisie.Categorie2, "no_categorie2" },
            { ElementDeSaisie.Categorie3, "no_categorie3" },
            { ElementDeSaisie.Categorie4, "no_categorie4" },
            { ElementDeSaisie.Niveau1, "no_niveau1" },
            { ElementDeSaisie.Niveau2, "no_niveau2" },
            { ElementDeSaisie.Niveau3, "no_niveau3" },
            { ElementDeSaisie.Niveau4, "no_niveau4" },
            { ElementDeSaisie.Taille, "no_libtaille" },
        };

        public static string Return(ElementDeSaisie Element)
        {
            string Colonne;
            // Element must be exactly one listed flag. Aucun or a combination such as Magasin |
            // Rayon throws ArgumentException instead of returning a column.
            if (!Colonnes.TryGetValue(Element, out Colonne))
                throw new System.ArgumentException("Niveau de saisie sans colonne : " + Element, "Element");
            return Colonne;
        }
    }

    // Quantités exprimées dans l'unité de mesure d'un produit vendu au poids, au volume ou à la longueur.
    public static class ConvertionMetrique
    {
        // Quantité vendue multipliée par la contenance de l'unité de vente (Taille, dans l'unité Metrique).
        public static string Qte(SystemeMetrique Metrique, decimal Quantite, int Taille)
        {
            // Invariant culture keeps a dot as the decimal separator, and "0.###" rounds to at
            // most three decimals and drops trailing zeros. For example, Quantite 1.5 with Taille
            // 250 gives "375", and 0.3333 with Taille 1 gives "0.333".
            return (Quantite * Taille).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string SymboleMetrique(SystemeMetrique Metrique)
        {
            switch (Metrique)
            {
                case SystemeMetrique.Gramme: return "g";
                case SystemeMetrique.Kilogramme: return "kg";
                case SystemeMetrique.Millilitre: return "ml";
                case SystemeMetrique.Centilitre: return "cl";
                case SystemeMetrique.Litre: return "l";
                case SystemeMetrique.Centimetre: return "cm";
                case SystemeMetrique.Metre: return "m";
                // AUCUN and any unlisted value give an empty symbol, so callers can append the
                // result without testing it.
                default: return "";
            }
        }
    }
}
