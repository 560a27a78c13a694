/*
 * Keeps one database row of a business object in memory and turns its changes into replication
 * instructions. Each TClassTable holds its column values and the set of columns changed since the
 * last read or save. It links to single child rows, registered through the constructor's Parent,
 * and to repeated child rows grouped in TTables, whose rows point back through Maitre. Read and
 * TTables.Load fill rows through ContexteMetier.SQLReader, the indexer records edits,
 * AddInstructions walks the tree to emit insert, update and delete instructions, and Sauve then
 * stores a created key and clears the change set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norroZo;
using RenviNex;
using RenviNex.Replication;

namespace RepMetier
{
    // Contexte de construction des tables d'un objet métier.
    public class ContexteCMetier
    {
        public readonly CMetier Metier;

        public ContexteCMetier(CMetier Metier)
        {
            this.Metier = Metier;
        }
    }

    // Une ligne d'une table d'un objet métier : valeurs lues, valeurs modifiées, tables filles.
    public class TClassTable
    {
        // Colonnes lues et écrites : toutes par défaut, ou celles forcées en ReadWrite.
        public class TComportement
        {
            /// <summary>
            /// Columns not named in Champs follow this default; ForceAll resets it and drops every
            /// per-column override.
            /// </summary>
            internal TypeRW ParDefaut = TypeRW.ReadWrite;
            internal readonly Dictionary<string, TypeRW> Champs = new Dictionary<string, TypeRW>(StringComparer.OrdinalIgnoreCase);

            public void ForceAll(TypeRW Type)
            {
                ParDefaut = Type;
                Champs.Clear();
            }

            public void Force(TypeRW Type, params string[] Noms)
            {
                // A later Force on the same name replaces the earlier type, and names are compared
                // case-insensitively.
                foreach (string n in Noms)
                    Champs[n] = Type;
            }

            internal bool Ecrit(string Nom)
            {
                TypeRW t;
                // Example: after ForceAll(None) and Force(ReadWrite, "libelle"), Ecrit("LIBELLE")
                // is true and Ecrit("prix") is false.
                return (Champs.TryGetValue(Nom, out t) ? t : ParDefaut) == TypeRW.ReadWrite;
            }
        }

        public readonly TRefTable Ref;
        public readonly TClassTable Parent;
        public readonly TComportement Comportement = new TComportement();
        /// <summary>
        /// Stands for this row's key inside one batch of instructions while the database key does
        /// not exist yet; GetMagicField and AddInstructions send it.
        /// </summary>
        internal readonly MagicNumber Magic = MagicNumber.CreateMagic();
        /// <summary>
        /// Set only for rows of a TTables; the master's key is written into this row when the row
        /// is created.
        /// </summary>
        internal TClassTable Maitre;
        private bool _Delete;
        private readonly List<TClassTable> _Tables = new List<TClassTable>();
        /// <summary>
        /// Holds one list per child table name; AddTables on an existing name replaces the list and
        /// its rows.
        /// </summary>
        private readonly Dictionary<string, TTables> _Listes = new Dictionary<string, TTables>();
        private readonly Dictionary<string, object> _Valeurs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _Modifies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TClassTable(TClassTable Parent, TRefTable Ref, ContexteCMetier Contexte = null)
        {
            this.Parent = Parent;
            this.Ref = Ref;
            // The row joins its parent's tree before EvConstruction fires, so handlers already
            // find it through the parent.
            Parent?._Tables.Add(this);
            Ref.OnConstruction(this);
        }

        public object this[string Champ]
        {
            get
            {
                object v;
                return _Valeurs.TryGetValue(Champ, out v) ? v : null;
            }
            set
            {
                // Any assignment counts as a change, even one with the same value, so the column
                // is sent on the next update.
                _Valeurs[Champ] = value;
                _Modifies.Add(Champ);
            }
        }

        private bool EstCle(string Champ)
        {
            return string.Equals(Champ, Ref.Cle, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A row stays in creation until its key column holds a value, either from a read or from
        /// Sauve.
        /// </summary>
        public bool IsCreation => this[Ref.Cle] == null;

        // La ligne a sa clé : lue en base ou sauvegardée.
        public bool IsPrimaryKey => !IsCreation;

        public bool IsDeleted => _Delete;

        // Clé de la ligne pour une instruction du même envoi : son numéro, ou en création son numéro magique.
        public MagicField GetMagicField()
        {
            return new MagicField(Ref.Cle, IsCreation ? "" : Convert.ToString(this[Ref.Cle]), Magic);
        }

        public void Delete()
        {
            _Delete = true;
        }

        // Lignes filles d'une table (plusieurs par ligne parente), déclarées par AddTables.
        public TTables GetTables(string Table)
        {
            // Throws KeyNotFoundException for a table never declared by AddTables.
            return _Listes[Table];
        }

        public TTables AddTables(TRefTable Ref)
        {
            return _Listes[Ref.Table] = new TTables(this, Ref);
        }

        public TClassTable GetTable(string Table)
        {
            // Searches this row first, then the single child rows depth first, with a
            // case-sensitive name match; rows of TTables are not included.
            return GetTables().FirstOrDefault(t => t.Ref.Table == Table);
        }

        public List<TClassTable> GetTables()
        {
            List<TClassTable> res = new List<TClassTable> { this };
            foreach (TClassTable t in _Tables)
                res.AddRange(t.GetTables());
            return res;
        }

        public TClassTable AddNewClassTable(TRefTable Ref, object Champs)
        {
            TClassTable t = new TClassTable(this, Ref);
            Ref.OnAddNewClassTable(t, Champs);
            return t;
        }

        // Lit la première ligne de la table qui répond aux conditions ; false si aucune.
        public bool Read(ContexteMetier ctx, params ChampWhere[] Conditions)
        {
            // Only conditions on this row's table are kept; with none, the query has no WHERE
            // clause.
            string where = string.Join(" AND ", Conditions.Where(c => c.Table == Ref.Table).Select(c => "(" + c.Sql + ")"));
            bool trouve = false;
            ctx.SQLReader("SELECT * FROM " + Ref.Table + (where == "" ? "" : " WHERE " + where) + " LIMIT 1", r =>
            {
                trouve = true;
                Remplir(r.DataReader);
            });
            // Cleared even when nothing was found, so edits made before Read are no longer sent.
            _Modifies.Clear();
            // Les tables liées par la clé qu'elle porte (critmod.no_modele) sont lues avec elle.
            foreach (TClassTable t in _Tables.Where(t => trouve && this[t.Ref.Cle] != null))
                t.Read(ctx, new ChampWhere(t.Ref.Table, t.Ref.Cle + " = " + Convert.ToInt64(this[t.Ref.Cle])));
            return trouve;
        }

        internal void Remplir(System.Data.IDataReader r)
        {
            _Valeurs.Clear();
            // The key column is always kept, other columns only when Comportement lets them be
            // written, and a database NULL is stored as null.
            for (int i = 0; i < r.FieldCount; i++)
                if (Comportement.Ecrit(r.GetName(i)) || EstCle(r.GetName(i)))
                    _Valeurs[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            _Modifies.Clear();
        }

        private static Field _Field(string Champ, object v)
        {
            switch (v)
            {
                // null is written as the literal text "%nil%"; types not listed here are sent as
                // their Convert.ToString text.
                case null: return new Field(Champ, "%nil%");
                case bool b: return new Field(Champ, b);
                case int i: return new Field(Champ, i);
                case long l: return new Field(Champ, l);
                case decimal d: return new Field(Champ, d);
                case double d: return new Field(Champ, d);
                case DateTime d: return new Field(Champ, d);
                default: return new Field(Champ, Convert.ToString(v));
            }
        }

        // Instructions d'écriture : création (clé calculée par le réplicateur, reprise par les lignes filles
        // par son numéro magique), mise à jour des champs modifiés, suppression. Une ligne vide n'est pas créée.
        public void AddInstructions(Instructions Liste, List<TClassTable> Crees = null)
        {
            // A null key gives "" here, as Convert.ToString does for null.
            string no = Convert.ToString(this[Ref.Cle]);
            // A deleted row sends a delete only if it exists in the database, and its children are
            // not visited at all.
            if (_Delete)
            {
                if (!IsCreation)
                    Liste.Add(new InstructionDelete(Ref.Table, no));
                return;
            }
            // Example: a new line of a TTables holding libelle and its master's key column keeps
            // only libelle here, because the key columns are added below as magic fields; an
            // existing row keeps only the columns changed since its read.
            List<Field> champs = _Valeurs.Where(kv => !EstCle(kv.Key) && Comportement.Ecrit(kv.Key) && (IsCreation || _Modifies.Contains(kv.Key))
                && !(IsCreation && Maitre != null && Maitre.EstCle(kv.Key))).Select(kv => _Field(kv.Key, kv.Value)).ToList();
            // A new row with no writable value is skipped, but its children are still visited
            // below.
            if (IsCreation && champs.Count > 0)
            {
                champs.Add(new MagicField(Ref.Cle, "", Magic));
                // The master's current key, or "" while the master is also new, goes with its
                // magic number so the replicator can link this insert to the master's.
                if (Maitre != null)
                    champs.Add(new MagicField(Maitre.Ref.Cle, Convert.ToString(Maitre[Maitre.Ref.Cle]), Maitre.Magic));
                Liste.Add(new InstructionInsert(Ref.Table, champs.ToArray()));
                // Crees receives the inserted rows in the same order as their inserts were added
                // to Liste.
                Crees?.Add(this);
            }
            else if (!IsCreation && champs.Count > 0)
                Liste.Add(new InstructionUpdate(Ref.Table, champs.ToArray(), no));
            // Children are handled after their parent, so a master's insert comes before the
            // inserts of its lines.
            foreach (TClassTable t in _Tables)
                t.AddInstructions(Liste, Crees);
            foreach (TTables l in _Listes.Values)
                foreach (TClassTable t in l.Lignes)
                    t.AddInstructions(Liste, Crees);
        }

        internal void Sauve(long NoCree)
        {
            // With NoCree 0 the key stays unset, so the row is still treated as new.
            if (IsCreation && NoCree != 0)
                _Valeurs[Ref.Cle] = NoCree;
            _Modifies.Clear();
        }

        internal IEnumerable<TClassTable> Arbre()
        {
            yield return this;
            // Walks in pre-order: this row, then each single child subtree, then each TTables line
            // subtree; unlike GetTables, lines are included.
            foreach (TClassTable t in _Tables.Concat(_Listes.Values.SelectMany(l => l.Lignes)).SelectMany(t => t.Arbre()))
                yield return t;
        }
    }

    // Lignes d'une table fille rattachées à une ligne parente par sa clé (detvte d'un ligvte).
    public class TTables
    {
        public readonly TClassTable Parent;
        public readonly TRefTable Ref;
        public readonly List<TClassTable> Lignes = new List<TClassTable>();

        public TTables(TClassTable Parent, TRefTable Ref)
        {
            this.Parent = Parent;
            this.Ref = Ref;
        }

        // Lignes non supprimées.
        public List<TClassTable> A_Afficher => Lignes.Where(l => !l.IsDeleted).ToList();

        public TClassTable AddNewClassTable(object Champs = null)
        {
            // The object initializer sets Maitre after the constructor has run, so EvConstruction
            // handlers still see it null; the line is not added to Parent's single child rows.
            TClassTable t = new TClassTable(null, Ref) { Maitre = Parent };
            Lignes.Add(t);
            Ref.OnAddNewClassTable(t, Champs);
            return t;
        }

        // Relit les lignes de la ligne parente.
        public void Load(ContexteMetier ctx)
        {
            // Cleared first, so unsaved lines, including deleted ones still waiting for their
            // delete, are dropped.
            Lignes.Clear();
            // Lines come in order of their own key; a parent whose key is null is queried with 0,
            // which Convert.ToInt64 returns for null.
            ctx.SQLReader("SELECT * FROM " + Ref.Table + " WHERE " + Parent.Ref.Cle + " = " + Convert.ToInt64(Parent[Parent.Ref.Cle]) + " ORDER BY " + Ref.Cle, r =>
            {
                TClassTable t = new TClassTable(null, Ref) { Maitre = Parent };
                t.Remplir(r.DataReader);
                Lignes.Add(t);
            });
        }
    }
}
