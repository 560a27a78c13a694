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
            internal TypeRW ParDefaut = TypeRW.ReadWrite;
            internal readonly Dictionary<string, TypeRW> Champs = new Dictionary<string, TypeRW>(StringComparer.OrdinalIgnoreCase);

            public void ForceAll(TypeRW Type)
            {
                ParDefaut = Type;
                Champs.Clear();
            }

            public void Force(TypeRW Type, params string[] Noms)
            {
                foreach (string n in Noms)
                    Champs[n] = Type;
            }

            internal bool Ecrit(string Nom)
            {
                TypeRW t;
                return (Champs.TryGetValue(Nom, out t) ? t : ParDefaut) == TypeRW.ReadWrite;
            }
        }

        public readonly TRefTable Ref;
        public readonly TClassTable Parent;
        public readonly TComportement Comportement = new TComportement();
        public bool Delete;
        private readonly List<TClassTable> _Tables = new List<TClassTable>();
        private readonly Dictionary<string, object> _Valeurs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _Modifies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TClassTable(TClassTable Parent, TRefTable Ref, ContexteCMetier Contexte = null)
        {
            this.Parent = Parent;
            this.Ref = Ref;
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
                _Valeurs[Champ] = value;
                _Modifies.Add(Champ);
            }
        }

        public bool IsPrimaryKey(string Champ)
        {
            return string.Equals(Champ, Ref.Cle, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsCreation => this[Ref.Cle] == null;

        public TClassTable GetTable(string Table)
        {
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
            string where = string.Join(" AND ", Conditions.Where(c => c.Table == Ref.Table).Select(c => "(" + c.Sql + ")"));
            bool trouve = false;
            ctx.SQLReader("SELECT * FROM " + Ref.Table + (where == "" ? "" : " WHERE " + where) + " LIMIT 1", r =>
            {
                trouve = true;
                _Valeurs.Clear();
                for (int i = 0; i < r.DataReader.FieldCount; i++)
                    if (Comportement.Ecrit(r.DataReader.GetName(i)) || IsPrimaryKey(r.DataReader.GetName(i)))
                        _Valeurs[r.DataReader.GetName(i)] = r.DataReader.IsDBNull(i) ? null : r.DataReader.GetValue(i);
            });
            _Modifies.Clear();
            return trouve;
        }

        private static Field _Field(string Champ, object v)
        {
            switch (v)
            {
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

        // Instructions d'écriture : création (le réplicateur calcule la clé), mise à jour des champs modifiés, suppression.
        public void AddInstructions(Instructions Liste)
        {
            string no = Convert.ToString(this[Ref.Cle]);
            if (Delete)
            {
                if (!IsCreation)
                    Liste.Add(new InstructionDelete(Ref.Table, no));
                return;
            }
            List<Field> champs = _Valeurs.Where(kv => !IsPrimaryKey(kv.Key) && Comportement.Ecrit(kv.Key) && (IsCreation || _Modifies.Contains(kv.Key)))
                .Select(kv => _Field(kv.Key, kv.Value)).ToList();
            if (IsCreation)
                Liste.Add(new InstructionInsert(Ref.Table, champs.ToArray()));
            else if (champs.Count > 0)
                Liste.Add(new InstructionUpdate(Ref.Table, champs.ToArray(), no));
            foreach (TClassTable t in _Tables)
                t.AddInstructions(Liste);
        }

        internal void Sauve(long NoCree)
        {
            if (IsCreation && NoCree != 0)
                _Valeurs[Ref.Cle] = NoCree;
            _Modifies.Clear();
        }
    }
}
