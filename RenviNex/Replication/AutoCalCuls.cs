using LoadResources;
using logger;
using RepClient;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using static RenviNex.Replication.NoReturns;

namespace RenviNex.Replication
{
    #region Calcul automatique aléatoire

    /// <summary>
    /// Base des calculs automatiques.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AutoCode))]
    [XmlInclude(typeof(AutoCalCul))]
    [XmlInclude(typeof(AutoMulti))]
    [XmlInclude(typeof(AutoCodeBarres))]
    [XmlInclude(typeof(AutoNumFacture))]
    public class AutoCalCuls : List<AutoCalCul>
    {
        #region '' Constructeur

        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        public AutoCalCuls()
        {
        }

        #endregion
    }

    /// <summary>
    /// Abstract auto calc field
    /// </summary>
    [Serializable]
    public abstract class AutoCalCul
    {
        #region '' Attributs


        /// <summary>
        /// Auto Number id
        /// </summary>
        protected MagicNumber _IdAuto;

        /// <summary>
        /// Utilisation d'une valeur d'un autocalcul rattaché à un magic number.
        /// </summary>
        [XmlAttribute("Id")]
        public UInt32 IdAuto { get { return _IdAuto.Magic; } set { _IdAuto = new MagicNumber(value); } }

        /// <summary>
        /// Champ de réfërence sur lequel est appliqué le calcul.
        /// </summary>
        protected internal string _DonneeCalcul = "";

        /// <summary>
        /// Champ associé du calcul automatique ou numéro de lignes lié au calcul automatique.
        /// </summary>
        [XmlAttribute("ChAuto")]
        public string ChampAutoCalcul { get { return _ChampAutoCalcul; } set { _ChampAutoCalcul = value; } }
        /// <summary>
        /// Champ associé du calcul automatique ou numéro de lignes lié au calcul automatique.
        /// </summary>
        protected string _ChampAutoCalcul = "";
        /// <summary>
        /// SQL for auto calculation.
        /// </summary>
        private string _SQLAutoCalcul = "";
        /// <summary>
        /// SQL main table for auto calculation.
        /// </summary>
        private string _SQLAutoCalculMainTable = "";
        /// <summary>
        /// SQL Reference
        /// </summary>
        protected string[] _SQLReference = new string[] { };
        /// <summary>
        /// Champs de référence utilisés dans la requête du calcul.
        /// </summary>
        public string[] SQLReference { get { return _SQLReference; } set { _SQLReference = value; } }

        /// <summary>
        /// Valeur utilisée si force. La valeur PRIME toujours sur toute autre, donc dès calcul, si celle ci n'est pas nulle, alors elle sera utilisé 
        /// pour tous les calculs subséquents fils/'liés'. 
        /// </summary>
        [XmlAttribute("FVal")]
        public string ForceValeur { get { return _ForceValeur; } set { _ForceValeur = value; } }
        /// <summary>
        /// Valeur utilisée si force. La valeur PRIME toujours sur toute autre, donc dès calcul, si celle ci n'est pas nulle, alors elle sera utilisé 
        /// pour tous les calculs subséquents fils.
        /// </summary>
        protected string _ForceValeur = "";
        /// <summary>
        /// Utilisation d'une valeur d'un autocalcul rattaché à un magic number.
        /// </summary>
        [Obsolete]
        public TLiens Liens { get { return _Liens; } }
        private TLiens _Liens = new TLiens();
        /// <summary>
        /// Is value write in Int64 Value and not Value.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public readonly bool IsInt64;
        #endregion

        #region '' Constructeur

        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        public AutoCalCul()
        {
            // Every instance gets an ID at construction. XML deserialization can then replace it
            // through IdAuto.
            if (_IdAuto == null) _IdAuto = MagicNumber.CreateMagic();
        }
        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        /// <param name="ChampAutoCalcul">Champ auto calcul.</param>
        /// <param name="SQLAutoCalcul">SQL auto calcul.</param>
        /// <param name="SQLReference">SQL de référence.</param>
        public AutoCalCul(string ChampAutoCalcul, int SQLAutoCalcul, params string[] SQLReference)
            : this()
        {
            this._ChampAutoCalcul = ChampAutoCalcul;
            this._SQLReference = SQLReference;
        }
        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        /// <param name="IsInt64">Is value write in Int64 Value and not Value.</param>
        protected AutoCalCul(bool IsInt64) : this() { this.IsInt64 = IsInt64; }

        #endregion

        /// <summary>
        /// Définis le contenu de la requete pour le calcul automatique.
        /// </summary>
        /// <param name="SQLAutoCalcul">Requète.</param>
        protected void SetSQLAutoCalcul(string SQLAutoCalcul, string SqlMainTable)
        {
            _SQLAutoCalcul = SQLAutoCalcul;
            _SQLAutoCalculMainTable = SqlMainTable;
        }

        /// <summary>
        /// CAlcul de l'auto field.
        /// </summary>
        /// <param name="InstructionInsert">Instruction insert&auto field.</param>
        protected internal virtual void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
        {
            // A missing field or a reference is calculated here. A field that already holds its
            // own value only feeds the magic table.
            Field Value = InstructionInsert.Fields.ReturnObject(_ChampAutoCalcul);
            if (Value == null || Value.IsRef()) //Null or magic field
            {
                // Stays 0 when the field is absent.
                UInt32 MagicID = 0;
                if (Value != null && Value is MagicField)
                {
                    MagicID = (Value as MagicField).MagicID;
                    // A magic ID already resolved in this operation space reuses that value, so
                    // every reference to it gets one code.
                    if (espaceOperation._DicMagic.ContainsKey(MagicID))
                    {
                        this._DonneeCalcul = espaceOperation._DicMagic[MagicID].Valeur;
                        InstructionInsert.Fields.Add(new Field(Value.Champ, espaceOperation._DicMagic[MagicID].Valeur));
                        return;
                    }
                }

                //Applique pour tous les types possibles
                if (this._DonneeCalcul == "")
                {
                    this._DonneeCalcul = CalculChampAuto(InstructionInsert);
                    if (this._Liens.Count > 0) _IdAffect(InstructionInsert, this._DonneeCalcul);
                }
                InstructionInsert.Fields.Add(new MagicField(this._ChampAutoCalcul, this._DonneeCalcul, MagicID));
                if (Value != null && Value is MagicField)
                {
                    // Registers the new value so later fields with the same magic ID resolve to
                    // it.
                    espaceOperation.AddMagic(new IDRetour(MagicID, this._DonneeCalcul, IsInt64));
                }
            }
            else if (Value != null && Value is MagicField)
            {
                UInt32 MagicID = (Value as MagicField).MagicID;
                // The first value registered for a magic ID wins, and later fields take the
                // registered one.
                if (!espaceOperation._DicMagic.ContainsKey(MagicID))
                {
                    espaceOperation.AddMagic(new IDRetour(MagicID, Value.Value, IsInt64));
                }
                this._DonneeCalcul = espaceOperation._DicMagic[MagicID].Valeur;
            }
        }
        /// <summary>
        /// Calcul auto.
        /// </summary>
        /// <param name="InstructionInsert">Instruction.</param>
        /// <returns>Valeur du champ auto calcul.</returns>
        protected virtual string CalculChampAuto(InstructionInsert InstructionInsert)
        {
            string _SQLTMP = "";
            try
            {
                // Debut Lock peux poser des problèmes de compatibilité avec autres DB
                System.Data.IDbCommand Commande = InstructionInsert._Operation._SqlConnection.CreateCommand();
                // The table name comes from SetSQLAutoCalcul, which must run before this call.
                Commande.CommandText = String.Format("LOCK TABLE {0} IN EXCLUSIVE MODE", _SQLAutoCalculMainTable);
                Commande.ExecuteNonQuery();
                // Fin du lock, normalement toute la transaction est isolee et la recuperation du code est interdite aux autres applications !

                Commande = InstructionInsert._Operation._SqlConnection.CreateCommand();
                if (this._SQLReference.Length > 0)
                {
                    string[] _Parametre = new string[this._SQLReference.Length];
                    for (int i = 0; i < this._SQLReference.Length; i++)
                    {
                        // A reference field missing from the insert fails here and is reported as
                        // UEG_Exception.
                        string _Valeur = InstructionInsert.Fields.ReturnObject(this._SQLReference[i]).Value;
                        // Quotes are doubled because the values are pasted into the SQL text.
                        _Parametre[i] = _Valeur == null ? null : _Valeur.Replace("'", "''");
                    }
                    _SQLTMP = String.Format(this._SQLAutoCalcul, _Parametre);
                }
                else
                    _SQLTMP = this._SQLAutoCalcul;
                Commande.CommandText = _SQLTMP;
                return Convert.ToString(Commande.ExecuteScalar());
            }
            catch (Exception ex)
            {
                // Carries the SQL text for diagnosis. The text is empty if the lock failed.
                throw new UEG_Exception(ex, 0, _SQLTMP);
            }
        }

        private void _IdAffect(Instruction Instruction, string Donnee)
        {
            // The ID table is built once per operation space from the last instruction list.
            if (Instruction._Operation._EspaceOperation._DicAutoID == null)
            {
                Instruction._Operation._EspaceOperation._DicAutoID = new Dictionary<uint, AutoCalCul>();
                _IdRef(Instruction._Operation._EspaceOperation._DicAutoID, Instruction._DernierList());
            }
            foreach (UInt32 IDLienAuto in this._Liens)
            {
                try
                {
                    // Linked IDs absent from the table are skipped silently.
                    Instruction._Operation._EspaceOperation._DicAutoID[IDLienAuto]._DonneeCalcul = Donnee;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Walks nested instructions recursively, and the first calculation found for an ID is
        /// kept.
        /// </summary>
        private void _IdRef(Dictionary<UInt32, AutoCalCul> DicAutoID, Instructions Instructions)
        {
            if (this._IdAuto == null)
                this._IdAuto = MagicNumber.CreateRepMagic();
            foreach (Instruction Instruction in Instructions)
            {
                if (Instruction is InstructionInsert)
                {
                    foreach (AutoCalCul Auto in (Instruction as InstructionInsert).AutoCalCuls)
                    {
                        if (!DicAutoID.ContainsKey(Auto._IdAuto.Magic))
                            DicAutoID.Add(Auto._IdAuto.Magic, Auto);
                    }
                }
                _IdRef(DicAutoID, Instruction.Instructions);
            }
        }

    }

    /// <summary>
    /// Integer text autonumber
    /// </summary>
    [Serializable]
    public class AutoCode : AutoCalCul
    {
        #region '' Constructeur

        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        public AutoCode() : base(true) { }

        /// <summary>
        /// Constructeur d'auto calcul.
        /// </summary>
        /// <param name="ChampAutoCalcul">Champ auto calcul.</param>
        /// <param name="No_Ref">Champ de référence.</param>
        public AutoCode(string ChampAutoCalcul, string No_Ref, string No_Ref2 = "", string ForceValeur="") : this()
        {
            this._ChampAutoCalcul = ChampAutoCalcul;
            this._No_Ref = No_Ref;
            this._No_Ref2 = No_Ref2;
            this._ForceValeur = ForceValeur;
        }

        #endregion

        #region '' XML properties
        /// <summary>
        /// CHamp de référence 1.
        /// </summary>
        [XmlAttribute("Ref")]
        public string No_Ref { get { return _No_Ref; } set { _No_Ref = value; } }
        /// <summary>
        /// CHamp de référence 2.
        /// </summary>
        [XmlAttribute("Ref2")]
        public string No_Ref2 { get { return _No_Ref2; } set { _No_Ref2 = value; } }
        /// <summary>
        /// CHamp de référence 2.
        /// </summary>
        protected string _No_Ref2 = "";
        /// <summary>
        /// CHamp de référence 1.
        /// </summary>
        protected string _No_Ref = "";
        #endregion

        /// <summary>
        /// CAlcul de l'auto field.
        /// </summary>
        /// <param name="InstructionInsert">Instruction insert&auto field.</param>
        protected internal override void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
        {
            // Codes pack a sequence above the low 14 bits and NUR in those bits, which 16383
            // masks. Only rows whose low bits equal NUR are read. Example with NUR 5: no row gives
            // 16389, and a max of 32773 keeps 32768 and gives 49157. '{0}' and {1} survive this
            // format and are filled later from SQLReference.
            SetSQLAutoCalcul(
                String.Format("SELECT CASE WHEN max({2} & ~{0}) + {3} is null THEN {1} ELSE max({2} & ~{0})+ {1} END FROM {4} WHERE ({2} & {0} = {3}) AND {5} = {6}{7}",
                                16384 - 1, 16384 + InstructionInsert.NUR, this._ChampAutoCalcul, InstructionInsert.NUR, InstructionInsert.Table, this._No_Ref,
                                "'{0}'", this._No_Ref2 == "" ? "" : String.Format(" AND {0} = {1}", this._No_Ref2, "{1}")),
                InstructionInsert.Table
                            );

            // Order matters: index 0 fills '{0}' and index 1 fills {1} in the query.
            if (this._No_Ref2 != "")
                this._SQLReference = new string[] { this._No_Ref, this._No_Ref2 };
            else
                this._SQLReference = new string[] { this._No_Ref };

            // Runs last because the base calculation reads the query and table set above.
            base.CalCul(InstructionInsert, NoReturns, espaceOperation);
        }
        
        /// <summary>
        /// Calcul auto.
        /// </summary>
        /// <param name="InstructionInsert">Instruction.</param>
        /// <returns>Valeur du champ auto calcul.</returns>
        protected override string CalculChampAuto(InstructionInsert InstructionInsert)
        {
            // There is one cache entry per table, NUR, reference values and licence. With a second
            // reference, a forced value replaces that field's value in the key.
            String Key = String.Format("{0}-{1}-{2}-{3}-{4}", InstructionInsert.Table, InstructionInsert.NUR,
                                                                    InstructionInsert.Fields.ReturnObject(this._No_Ref).Value,
                                                                    InstructionInsert._Operation._Environment.Daemon.Licence.LicenceID,
                                                                    this._No_Ref2 == "" ? "" : 
                                                                        this._ForceValeur == "" ? InstructionInsert.Fields.ReturnObject(this._No_Ref2).Value :
                                                                            this._ForceValeur);

            if (InstructionInsert._Operation._EspaceOperation._MaxCode.ContainsKey(Key))
            {
                // Later codes for the same key skip the database. Adding 16384 keeps the NUR bits
                // and advances the sequence, so 49157 becomes 65541.
                Int64 value = InstructionInsert._Operation._EspaceOperation._MaxCode[Key] + 16384;
                InstructionInsert._Operation._EspaceOperation._MaxCode[Key] = value;
                return value.ToString();
            }
            else
            {
                // The first code for a key comes from the locked query and seeds the cache.
                string output = base.CalculChampAuto(InstructionInsert);
                InstructionInsert._Operation._EspaceOperation._MaxCode.Add(Key, Convert.ToInt64(output));
                return output;
            }
        }
    }


    #endregion
}
