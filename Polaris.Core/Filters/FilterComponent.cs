/*
 * Holds, per category name, values to include or exclude, plus named nested components that each
 * hold their own values. The whole tree is read from and written to XML through XMLFilter, and
 * turned into one SQL condition through SQLFilter. FilterQuery stores the query text here and in
 * every nested component. SQLFilter matches that text to map each table to its alias, so
 * FilterQuery must come first for any category condition to appear. RegisterAllFilters gives known
 * categories their SQL templates; a name loaded from XML that no registration covers has no
 * category, is written back to XML and adds no SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Filters.Extractor;

namespace Filters
{
    // Filtre d'extraction : XML <filters><filter name="cat"><v mode="Include">no</v>...</filter><component name="..."><filters>...</filters></component></filters>
    // traduit en condition SQL sur les tables de la requête donnée par FilterQuery.
    public class FilterComponent
    {
        // Catégories connues : nom | nomtable de mappage | table:modèle SQL ({0} = alias de la table, {1} = IN (...)) ...
        private static readonly string[] _AllCategories =
        {
            "magasin|magasin|magasin:{0}.no_magasin {1}|entvte:{0}.no_magasin {1}|ligvte:{0}.no_magasin {1}|membre:{0}.no_magasin {1}",
            "rayon|rayon|famille:{0}.no_rayon {1}|sous_famille:{0}.no_famille IN (SELECT no_famille FROM famille WHERE no_rayon {1})|modele:{0}.no_sous_famille IN (SELECT sf.no_sous_famille FROM sous_famille sf JOIN famille f ON f.no_famille = sf.no_famille WHERE f.no_rayon {1})",
            "famille|famille|famille:{0}.no_famille {1}|sous_famille:{0}.no_famille {1}|modele:{0}.no_sous_famille IN (SELECT no_sous_famille FROM sous_famille WHERE no_famille {1})",
            "sous_famille|sous_famille|sous_famille:{0}.no_sous_famille {1}|modele:{0}.no_sous_famille {1}",
            "marque|marque|modele:{0}.no_marque {1}",
            "categorie1|categorie|modele:{0}.no_categorie1 {1}",
            "categorie2|categorie|modele:{0}.no_categorie2 {1}",
            "categorie3|categorie|modele:{0}.no_categorie3 {1}",
            "categorie4|categorie|modele:{0}.no_categorie4 {1}",
            "modele|modele|modele:{0}.no_modele {1}|critmod:{0}.no_modele {1}",
            "niveau1|niveau|critmod:{0}.no_niveau1 {1}",
            "niveau2|niveau|critmod:{0}.no_niveau2 {1}",
            "niveau3|niveau|critmod:{0}.no_niveau3 {1}",
            "niveau4|niveau|critmod:{0}.no_niveau4 {1}",
            "article|article|article:{0}.no_article {1}|ligvte:{0}.no_article {1}",
            "familleclient|familleclient|familleclient:{0}.no_familleclient {1}|membre:{0}.no_familleclient {1}",
            "membre|membre|membre:{0}.no_membre {1}|carte:{0}.no_membre {1}"
        };

        /// <summary>
        /// Group 1 is the word after FROM, JOIN or a comma. Group 2 is the next word, with or
        /// without AS, unless it is one of the listed keywords. Case is ignored. Example: "FROM
        /// entvte e JOIN ligvte AS l ON ..." gives entvte/e and ligvte/l, while "FROM magasin WHERE
        /// ..." gives magasin with no alias, because WHERE is excluded.
        /// </summary>
        private static readonly Regex _FromTables = new Regex(@"(?:\bFROM|\bJOIN|,)\s+([a-z_][a-z0-9_.]*)(?:\s+(?:AS\s+)?(?!(?:LEFT|RIGHT|INNER|OUTER|FULL|CROSS|JOIN|ON|USING|WHERE|GROUP|ORDER|LIMIT|NATURAL)\b)([a-z_][a-z0-9_]*))?", RegexOptions.IgnoreCase);

        private readonly Dictionary<string, Filter> _Filters = new Dictionary<string, Filter>();
        /// <summary>
        /// Keyed by the name attribute of each component element; a later element with the same
        /// name replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, FilterComponent> _Components = new Dictionary<string, FilterComponent>();
        private string _Query = "";
        /// <summary>
        /// Cached XML text; null means it is rebuilt on the next read.
        /// </summary>
        private string _XMLFilter = null;
        private bool _Loaded = false;              // un XML a été donné : il est rendu même vide

        public bool ControlInterphace = true;      // contrôle des saisies par l'interface (composants graphiques)
        public bool ActiveHaving = false;
        /// <summary>
        /// When Exclude, SQLFilter adds a quarantaine = 0 test on the first table found in the
        /// query.
        /// </summary>
        public Extractor.Filters.QuarantineState IncludeQuarantineDatas = Extractor.Filters.QuarantineState.Include;

        public IEnumerable<KeyValuePair<string, Filter>> RAWFilter
        {
            get { return _Filters; }
        }

        public Filter this[string Key]
        {
            get { return _Filters[Key]; }
        }

        /// <summary>
        /// False for names that only came from XML, whose filters add no SQL.
        /// </summary>
        public bool Contains(string Key)
        {
            Filter f;
            return _Filters.TryGetValue(Key, out f) && f.Category != null;
        }

        /// <summary>
        /// Each definition splits on '|' into name, mapping table and table:template pairs cut at
        /// the first ':'. Example: "marque|marque|modele:{0}.no_marque {1}" gives category marque
        /// with one condition, key modele, template "{0}.no_marque {1}". Pair order matters, since
        /// SQLCondition uses the first table present in the query.
        /// </summary>
        public void RegisterAllFilters()
        {
            foreach (string def in _AllCategories)
            {
                string[] parts = def.Split('|');
                var conditions = parts.Skip(2).Select(p => new KeyValuePair<string, string>(p.Substring(0, p.IndexOf(':')), p.Substring(p.IndexOf(':') + 1))).ToArray();
                Filter old;
                Filter f = new Filter(parts[0], new FilterCategory(parts[0], new ExtractInfos(parts[1], conditions)));
                // Values already held under this name, for example loaded from XML before
                // registration, are copied into the new filter and so become active; a previously
                // obtained Filter object no longer reflects this component.
                if (_Filters.TryGetValue(parts[0], out old))
                    foreach (var kv in old.Datas)
                        f.Datas[kv.Key] = kv.Value;
                _Filters[parts[0]] = f;
            }
            foreach (FilterComponent c in _Components.Values)
                c.RegisterAllFilters();
        }

        /// <summary>
        /// A new child gets the categories only when this component has at least one registered
        /// filter, so children match their parent.
        /// </summary>
        protected virtual FilterComponent CreateComponent()
        {
            FilterComponent c = new FilterComponent();
            if (_Filters.Values.Any(f => f.Category != null))
                c.RegisterAllFilters();
            return c;
        }

        public List<FilterComponent> GetFilterComponentsList()
        {
            List<FilterComponent> res = new List<FilterComponent>();
            foreach (FilterComponent c in _Components.Values)
            {
                res.Add(c);
                res.AddRange(c.GetFilterComponentsList());
            }
            return res;
        }

        // Requête (FROM ... JOIN ...) sur laquelle porte le filtre.
        public virtual void FilterQuery(string Query)
        {
            // Null is stored as an empty query, which yields no aliases and so no category
            // condition.
            _Query = Query ?? "";
            foreach (FilterComponent c in _Components.Values)
                c.FilterQuery(Query);
        }

        /// <summary>
        /// Clears only the cached XML, recursively; needed after changing a filter's Datas
        /// directly, since the getter would otherwise return the old text.
        /// </summary>
        public void Invalidate()
        {
            _XMLFilter = null;
            foreach (FilterComponent c in _Components.Values)
                c.Invalidate();
        }

        public string XMLFilter
        {
            get
            {
                if (_XMLFilter == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(_ToXml(doc));
                    // With no values anywhere and no XML ever set, the result is "" rather than an
                    // empty filters element.
                    _XMLFilter = _IsEmpty && !_Loaded ? "" : doc.OuterXml;
                }
                return _XMLFilter;
            }
            set
            {
                // Values are cleared but filters keep their categories, so the load below reuses
                // the registrations.
                foreach (Filter f in _Filters.Values)
                    f.Datas.Clear();
                _Components.Clear();
                _Loaded = !string.IsNullOrWhiteSpace(value);
                if (_Loaded)
                {
                    XmlDocument doc = new XmlDocument();
                    // Malformed XML throws XmlException here, after values and components have
                    // already been cleared.
                    doc.LoadXml(value);
                    _Load(doc.DocumentElement);
                }
                _XMLFilter = null;
            }
        }

        private bool _IsEmpty
        {
            get { return _Filters.Values.All(f => f.Datas.IsEmpty) && _Components.Values.All(c => c._IsEmpty); }
        }

        private XmlElement _ToXml(XmlDocument Doc)
        {
            XmlElement root = Doc.CreateElement("filters");
            foreach (Filter f in _Filters.Values.Where(f => !f.Datas.IsEmpty))
            {
                XmlElement ef = (XmlElement)root.AppendChild(Doc.CreateElement("filter"));
                ef.SetAttribute("name", f.Name);
                // Values are sorted by key, so one set always gives the same order within its
                // filter element.
                foreach (var kv in f.Datas.OrderBy(kv => kv.Key))
                {
                    XmlElement ev = (XmlElement)ef.AppendChild(Doc.CreateElement("v"));
                    ev.SetAttribute("mode", kv.Value.ToString());
                    ev.InnerText = kv.Key;
                }
            }
            foreach (var kc in _Components.Where(kc => !kc.Value._IsEmpty))
            {
                XmlElement ec = (XmlElement)root.AppendChild(Doc.CreateElement("component"));
                ec.SetAttribute("name", kc.Key);
                ec.AppendChild(kc.Value._ToXml(Doc));
            }
            return root;
        }

        private void _Load(XmlElement Root)
        {
            // Non-element nodes and elements other than filter and component are skipped; a
            // missing name attribute gives the empty name.
            foreach (XmlElement e in Root.ChildNodes.OfType<XmlElement>())
            {
                string name = e.GetAttribute("name");
                if (e.LocalName == "filter")
                {
                    Filter f;
                    // An unknown name becomes a filter with no category; repeated filter elements
                    // for one name merge, and a repeated value keeps its last mode.
                    if (!_Filters.TryGetValue(name, out f))
                        _Filters[name] = f = new Filter(name, null);
                    // Mode is parsed ignoring case; an unknown mode throws ArgumentException,
                    // leaving the load partly done.
                    foreach (XmlElement v in e.ChildNodes.OfType<XmlElement>())
                        f.Datas[v.InnerText] = (Filter.FilterMode)Enum.Parse(typeof(Filter.FilterMode), v.GetAttribute("mode"), true);
                }
                else if (e.LocalName == "component")
                {
                    FilterComponent c = CreateComponent();
                    // The child gets the current query first, so its SQLFilter works without
                    // another FilterQuery call.
                    c.FilterQuery(_Query);
                    // Only the first child element is loaded, whatever its name.
                    XmlElement inner = e.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                    if (inner != null)
                        c._Load(inner);
                    _Components[name] = c;
                }
            }
        }

        // Condition SQL du filtre et de ses composants sur les tables de la requête ; "" sans filtre.
        public virtual string SQLFilter
        {
            get
            {
                Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in _FromTables.Matches(_Query))
                {
                    string table = m.Groups[1].Value;
                    // A table named twice, as in a self-join, keeps its first alias, so conditions
                    // apply to that occurrence only.
                    if (!aliases.ContainsKey(table))
                        aliases[table] = m.Groups[2].Success ? m.Groups[2].Value : table;
                }
                // Example: magasin including 1 and 2 on "FROM entvte e JOIN ligvte l ..." finds no
                // magasin table, then finds entvte, giving "(e.no_magasin IN ('1', '2'))"; also
                // excluding 3 adds "NOT COALESCE((e.no_magasin IN ('3')), FALSE)", joined by AND.
                List<string> conds = _Filters.Values.Select(f => f.SQLCondition(aliases)).Where(c => c != null).ToList();
                conds.AddRange(_Components.Values.Select(c => c.SQLFilter).Where(c => c != ""));
                Match premiere = _FromTables.Match(_Query);
                // The first regex match is taken as the main table; e.g. "FROM ligvte l" gives
                // "l.quarantaine = 0", and an unaliased table uses its name.
                if (IncludeQuarantineDatas == Extractor.Filters.QuarantineState.Exclude && premiere.Success)
                    conds.Add((premiere.Groups[2].Success ? premiere.Groups[2].Value : premiere.Groups[1].Value) + ".quarantaine = 0");
                return conds.Count == 0 ? "" : "(" + string.Join(" AND ", conds) + ")";
            }
        }
    }
}
