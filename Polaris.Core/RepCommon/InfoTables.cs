// Description du schéma PostgreSQL (tables, colonnes, clés, relations), lue dans le catalogue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace RepCommon
{
    /// <summary>
    /// Load sets Data for ordinary and partitioned tables (relkind r, p) and Vue for views and
    /// materialized views (v, m).
    /// </summary>
    public enum TypeTable
    {
        Data,
        Vue,
    }

    public class DescriptionChamp
    {
        public string Nom;
        // Longueur maximale d'un texte, 0 si elle n'est pas bornée.
        public int Taille;
    }

    /// <summary>
    /// Fields are stored in column order with dropped columns skipped, so a position here is a list
    /// index, not a PostgreSQL attnum.
    /// </summary>
    public class DescriptionChamps : List<DescriptionChamp>
    {
        public int ReturnPos(string Nom)
        {
            // The name match ignores case. The result is -1 when the name is absent, and the first
            // match when two names differ only by case.
            return FindIndex(c => string.Equals(c.Nom, Nom, StringComparison.OrdinalIgnoreCase));
        }

        public DescriptionChamp ReturnObject(string Nom)
        {
            int Pos = ReturnPos(Nom);
            return Pos < 0 ? null : this[Pos];
        }
    }

    // Une clé : positions de ses colonnes dans InfoTable.Champs. Contrainte nomme le contrôleur de clé
    // (le commentaire de l'index, nom complet d'une classe RenviNex.ControlCle) ou vaut "".
    public class DescriptionCle
    {
        public int[] Index = new int[0];
        public bool Unique;
        public string Contrainte = "";
    }

    // Une clé étrangère vue d'une table : Index sur cette table, ForeignIndex sur ForeignTable.
    public class DescriptionRelation
    {
        public string Name;
        public int[] Index;
        public string ForeignTable;
        public int[] ForeignIndex;
    }

    public class DescriptionRelations : CollectionBase
    {
        public DescriptionRelation this[int i] => (DescriptionRelation)List[i];

        public void Add(DescriptionRelation Relation)
        {
            List.Add(Relation);
        }
    }

    public class InfoTable
    {
        public string Table;
        public TypeTable TypeTable;
        public DescriptionChamps Champs = new DescriptionChamps();
        /// <summary>
        /// This default key has an empty Index and stays in place when pg_index reports no primary
        /// key for the table.
        /// </summary>
        public DescriptionCle ClePrimaire = new DescriptionCle { Unique = true };
        // Index uniques ou non, hors clé primaire.
        public List<DescriptionCle> Index = new List<DescriptionCle>();
        // Clés de cette table vers d'autres tables.
        public DescriptionRelations RelationMontante = new DescriptionRelations();
        // Clés d'autres tables vers celle-ci.
        public DescriptionRelations RelationDescendante = new DescriptionRelations();

        public DescriptionChamp this[string Champ] => Champs.ReturnObject(Champ);
    }

    public class InfoTables : KeyedCollection<string, InfoTable>
    {
        /// <summary>
        /// Table names ignore case, so "Article" and "article" find the same entry, and adding two
        /// tables whose names differ only by case throws.
        /// </summary>
        public InfoTables() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(InfoTable Item) => Item.Table;

        public InfoTable ReturnObject(string Table)
        {
            InfoTable Info;
            // The inner Dictionary can still be null when the collection is empty, hence the
            // check. The name is trimmed, and a null or unknown name gives null instead of
            // KeyNotFoundException.
            if (Table != null && Dictionary != null && Dictionary.TryGetValue(Table.Trim(), out Info))
                return Info;
            return null;
        }

        /// <summary>
        /// This hides the base string indexer, so a lookup by name returns null instead of
        /// throwing.
        /// </summary>
        public new InfoTable this[string Table] => ReturnObject(Table);

        // Coupe un texte à la taille de sa colonne, le dernier caractère gardé devenant Glyph.
        public string TruncField(string Txt, string Table, string Champ, char Glyph = '…')
        {
            DescriptionChamp Descr = this[Table]?[Champ];
            // Unknown tables or columns, unbounded lengths (Taille 0), null text and text that
            // already fits are all returned unchanged.
            if (Txt == null || Descr == null || Descr.Taille <= 0 || Txt.Length <= Descr.Taille)
                return Txt;
            // With Taille 10, a 12-character text keeps 9 characters plus Glyph, 10 in total.
            return Txt.Substring(0, Descr.Taille - 1) + Glyph;
        }

        // Lit le schéma courant de la base ouverte.
        public static InfoTables Load(IDbConnection SqlConnection)
        {
            InfoTables Tables = new InfoTables();
            // This maps each table name to a lookup from attnum to position in Champs. The first
            // query fills it and Colonnes reads it for the index and foreign-key queries, so this
            // query must run first.
            Dictionary<string, Dictionary<int, int>> Positions = new Dictionary<string, Dictionary<int, int>>();

            // For varchar and bpchar, atttypmod holds the declared length plus 4, so varchar(30)
            // gives 30. Other types and unbounded lengths give 0. Rows are sorted by table then
            // attnum, so the columns of each table arrive together and in order.
            Lire(SqlConnection, @"SELECT c.relname::text, c.relkind::text, a.attname::text, a.attnum::text,
                    (CASE WHEN t.typname IN ('varchar', 'bpchar') AND a.atttypmod > 4 THEN a.atttypmod - 4 ELSE 0 END)::text
                FROM pg_class AS c JOIN pg_namespace AS n ON n.oid = c.relnamespace
                JOIN pg_attribute AS a ON a.attrelid = c.oid AND a.attnum > 0 AND NOT a.attisdropped
                JOIN pg_type AS t ON t.oid = a.atttypid
                WHERE n.nspname = current_schema() AND c.relkind IN ('r', 'p', 'v', 'm')
                ORDER BY c.relname, a.attnum", r =>
            {
                string Nom = r.GetString(0);
                InfoTable Table = Tables.ReturnObject(Nom);
                if (Table == null)
                {
                    Table = new InfoTable { Table = Nom, TypeTable = r.GetString(1) == "r" || r.GetString(1) == "p" ? TypeTable.Data : TypeTable.Vue };
                    Tables.Add(Table);
                    Positions[Nom] = new Dictionary<int, int>();
                }
                // The position is recorded before the Add, so it equals the new field's index. For
                // example, attnum 3 following a dropped attnum 2 gets position 1.
                Positions[Nom][int.Parse(r.GetString(3))] = Table.Champs.Count;
                Table.Champs.Add(new DescriptionChamp { Nom = r.GetString(2), Taille = int.Parse(r.GetString(4)) });
            });

            // indkey is an int2vector whose text form is space-separated attnums. Booleans cast to
            // text read "true" or "false", and the index comment becomes Contrainte.
            Lire(SqlConnection, @"SELECT c.relname::text, i.indisprimary::text, i.indisunique::text, i.indkey::text,
                    COALESCE(obj_description(i.indexrelid, 'pg_class'), '')
                FROM pg_index AS i JOIN pg_class AS c ON c.oid = i.indrelid JOIN pg_namespace AS n ON n.oid = c.relnamespace
                WHERE n.nspname = current_schema()", r =>
            {
                InfoTable Table = Tables.ReturnObject(r.GetString(0));
                int[] Index = Colonnes(Positions, r.GetString(0), r.GetString(3));
                // The index is skipped if its table was not loaded, or if it covers an expression
                // (attnum 0 is not in Positions).
                if (Table == null || Index == null)
                    return;
                DescriptionCle Cle = new DescriptionCle { Index = Index, Unique = r.GetString(2) == "true", Contrainte = r.GetString(4).Trim() };
                if (r.GetString(1) == "true")
                    Table.ClePrimaire = Cle;
                else
                    Table.Index.Add(Cle);
            });

            // conkey and confkey list the paired columns in the same order. Sorting by name keeps
            // the relation order stable between loads. Only the child table is filtered by schema,
            // so a parent that was not loaded makes Mere null and the key is skipped.
            Lire(SqlConnection, @"SELECT co.conname::text, c.relname::text, f.relname::text, array_to_string(co.conkey, ' '), array_to_string(co.confkey, ' ')
                FROM pg_constraint AS co JOIN pg_class AS c ON c.oid = co.conrelid JOIN pg_class AS f ON f.oid = co.confrelid
                JOIN pg_namespace AS n ON n.oid = c.relnamespace
                WHERE co.contype = 'f' AND n.nspname = current_schema()
                ORDER BY co.conname", r =>
            {
                InfoTable Fille = Tables.ReturnObject(r.GetString(1)), Mere = Tables.ReturnObject(r.GetString(2));
                int[] IndexFille = Colonnes(Positions, r.GetString(1), r.GetString(3));
                int[] IndexMere = Colonnes(Positions, r.GetString(2), r.GetString(4));
                if (Fille == null || Mere == null || IndexFille == null || IndexMere == null)
                    return;
                Fille.RelationMontante.Add(new DescriptionRelation { Name = r.GetString(0), Index = IndexFille, ForeignTable = Mere.Table, ForeignIndex = IndexMere });
                // Each foreign key is stored on both sides with Index and ForeignIndex swapped, so
                // Index always refers to the table that owns the relation.
                Mere.RelationDescendante.Add(new DescriptionRelation { Name = r.GetString(0), Index = IndexMere, ForeignTable = Fille.Table, ForeignIndex = IndexFille });
            });

            return Tables;
        }

        // Numéros de colonnes PostgreSQL (séparés par des espaces) vers positions dans Champs ; null pour un index sur expression.
        private static int[] Colonnes(Dictionary<string, Dictionary<int, int>> Positions, string Table, string AttNums)
        {
            Dictionary<int, int> Pos;
            if (!Positions.TryGetValue(Table, out Pos))
                return null;
            // With Pos {1→0, 3→1}, the text "1 3" gives [0, 1]. Any attnum missing from Pos gives
            // -1.
            int[] Index = AttNums.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Select(n => Pos.TryGetValue(n, out int p) ? p : -1).ToArray();
            // An empty list or any unknown column returns null, and the callers then skip the row.
            return Index.Length == 0 || Index.Contains(-1) ? null : Index;
        }

        private static void Lire(IDbConnection SqlConnection, string Sql, Action<IDataReader> Ligne)
        {
            // Command and reader are disposed at the end of each query, before the next query uses
            // the same connection.
            using (IDbCommand Cmd = SqlConnection.CreateCommand())
            {
                Cmd.CommandText = Sql;
                using (IDataReader r = Cmd.ExecuteReader())
                {
                    while (r.Read())
                        Ligne(r);
                }
            }
        }
    }
}
