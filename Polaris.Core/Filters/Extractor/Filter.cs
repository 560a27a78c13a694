using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Filters.Extractor
{
    // Où et comment une catégorie de filtre s'applique : par table, un modèle SQL ({0} = alias, {1} = "IN (...)").
    public class ExtractInfos
    {
        public readonly string MappageTable;        // nomtable de la table mappage pour les numéros filtrés
        public readonly KeyValuePair<string, string>[] Conditions;

        public ExtractInfos(string MappageTable, KeyValuePair<string, string>[] Conditions)
        {
            this.MappageTable = MappageTable;
            this.Conditions = Conditions;
        }
    }

    public class FilterCategory
    {
        public readonly string Name;
        public readonly ExtractInfos ExtractInfos;

        public FilterCategory(string Name, ExtractInfos ExtractInfos)
        {
            this.Name = Name;
            this.ExtractInfos = ExtractInfos;
        }
    }

    public static class Filters
    {
        // Lignes en quarantaine : gardées (Include) ou écartées (Exclude) par le filtre.
        public enum QuarantineState { Include, Exclude }
    }

    // Valeurs retenues (Include) ou écartées (Exclude) d'une catégorie.
    public class Filter
    {
        public enum FilterMode
        {
            Include,
            Exclude
        }

        public readonly string Name;
        public readonly FilterCategory Category;    // null pour une catégorie inconnue (conservée telle quelle)
        public readonly ConcurrentDictionary<string, FilterMode> Datas = new ConcurrentDictionary<string, FilterMode>();

        public Filter(string Name, FilterCategory Category)
        {
            this.Name = Name;
            this.Category = Category;
        }

        // Condition SQL sur la première table de la requête que la catégorie connaît ; null si aucune.
        public string SQLCondition(IDictionary<string, string> AliasByTable)
        {
            if (Category == null || Datas.IsEmpty)
                return null;
            foreach (KeyValuePair<string, string> cond in Category.ExtractInfos.Conditions)
            {
                string alias;
                if (!AliasByTable.TryGetValue(cond.Key, out alias))
                    continue;
                List<string> parts = new List<string>();
                string include = _List(FilterMode.Include), exclude = _List(FilterMode.Exclude);
                if (include != null)
                    parts.Add("(" + string.Format(cond.Value, alias, include) + ")");
                if (exclude != null)
                    parts.Add("NOT COALESCE((" + string.Format(cond.Value, alias, exclude) + "), FALSE)");
                return string.Join(" AND ", parts);
            }
            return null;
        }

        private string _List(FilterMode Mode)
        {
            string[] values = Datas.Where(kv => kv.Value == Mode).Select(kv => "'" + kv.Key.Replace("'", "''") + "'").OrderBy(v => v).ToArray();
            return values.Length == 0 ? null : "IN (" + string.Join(", ", values) + ")";
        }
    }
}
