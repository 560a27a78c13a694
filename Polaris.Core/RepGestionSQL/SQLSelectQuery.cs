/*
 * Query is rebuilt from the current fields and clauses each time it is read, so fields and clauses
 * can still change between reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RepGestionSQL
{
    // Requête SELECT assemblée : champs, FROM, WHERE ; le GROUP BY des champs non agrégés est ajouté d'office
    // dès qu'un champ agrège, et un WHERE qui commence par "AND" est accepté.
    public class SQLSelectQuery
    {
        /// <summary>
        /// Matches a known aggregate name followed by an opening parenthesis, so "COUNT(*)" or "sum
        /// (qte)" counts as an aggregate, while a column named count does not.
        /// </summary>
        private static readonly Regex _Agregat = new Regex(@"\b(SUM|COUNT|AVG|MIN|MAX|ARRAY_ACCUM|ARRAY_AGG|STRING_AGG|BOOL_AND|BOOL_OR|EVERY)\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex _EtInitial = new Regex(@"^\s*AND\b", RegexOptions.IgnoreCase);

        public readonly int UID;
        public string FromClause = "";
        public string WhereClause = "";
        private readonly List<string> _Champs = new List<string>();

        public SQLSelectQuery()
            : this(0)
        {
        }

        public SQLSelectQuery(int UID)
        {
            this.UID = UID;
        }

        public void AddSelectField(params string[] Champs)
        {
            _Champs.AddRange(Champs);
        }

        public string Query
        {
            get
            {
                string sql = "SELECT " + string.Join(", ", _Champs) + " FROM " + FromClause;
                // Stripping a leading AND lets callers append conditions as " AND a = 1 AND b =
                // 2", which gives "WHERE a = 1 AND b = 2"; an empty or null clause adds no WHERE.
                string where = _EtInitial.Replace(WhereClause ?? "", "").Trim();
                if (where != "")
                    sql += " WHERE " + where;
                List<string> groupes = _Champs.Where(c => !_Agregat.IsMatch(c)).ToList();
                // GROUP BY appears only when aggregated and plain fields are mixed: for "no_mag",
                // "SUM(qte)" it lists no_mag. It is left out when all fields aggregate or none
                // does, and fields are repeated exactly as written.
                if (groupes.Count > 0 && groupes.Count < _Champs.Count)
                    sql += " GROUP BY " + string.Join(", ", groupes);
                return sql;
            }
        }
    }
}
