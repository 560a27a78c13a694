/*
 * Inserts one row built from its Fields and then runs the child instructions. On a normal
 * instruction, the auto-calculations run first; when the key column holds no value,
 * GetUpdateMagicField and _ForceNoInterne are called and the resulting key value, parsed as a
 * long, is stored in the NoReturn before the INSERT runs through _Execute. An instruction marked
 * ForceEdition goes through WriteSqlReplicateur instead, which inserts, maps the number onto an
 * existing row, or only warns. Either way the instruction is then marked ForceEdition, so running
 * it again takes the WriteSqlReplicateur path.
 */
using LoadResources;
using logger;
using RepCommon;
using RepCommon.Constantes;
using RenviNex.Replication.Dll;
using RepGestionSQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;
using static logger.SimpleLogHelper;
using System.Xml.Serialization;
using System.Linq;

namespace RenviNex.Replication
{
    [Serializable()]
    public class InstructionInsert : InstructionIU
    {
        protected AutoCalCuls _AutoCalCuls = new AutoCalCuls();

        [XmlArray("AutoCs"), XmlArrayItem("AutoC")]
        public AutoCalCuls AutoCalCuls => this._AutoCalCuls;

        public InstructionInsert()
        {
        }

        public InstructionInsert(string table, Field[] fields)
          : base(table, fields)
        {
        }

        public InstructionInsert(string table, Fields fields)
          : base(table, fields)
        {
        }

        public InstructionInsert(string table, Field[] fields, params AutoCalCul[] AutoCalCul)
          : this(table, fields)
        {
            this._AutoCalCuls.AddRange((IEnumerable<AutoCalCul>)AutoCalCul);
        }

        public InstructionInsert(string table, Fields fields, params AutoCalCul[] AutoCalCul)
          : this(table, fields)
        {
            this._AutoCalCuls.AddRange((IEnumerable<AutoCalCul>)AutoCalCul);
        }

        /// <summary>
        /// Produces "INSERT INTO t (a ,b) VALUES (x, y)", where each value comes from SafeValue;
        /// each loop leaves two trailing characters that Remove cuts off.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("INSERT INTO ");
            stringBuilder.Append(this._Table);
            stringBuilder.Append(" (");
            foreach (Field field in (CollectionBase)this._Fields)
            {
                stringBuilder.AppendFormat("{0} ,", field.Champ);
            }

            stringBuilder = stringBuilder.Remove(stringBuilder.Length - 2, 2);
            stringBuilder.Append(") VALUES (");
            foreach (Field field in (CollectionBase)this._Fields)
            {
                // Only normal instructions call AssureUnicity; a ForceEdition insert keeps the
                // value it carries.
                if (field is AutoIncrementStringField && this.TypeInstruction == RepCommon.TypeInstruction.Normale)
                {
                    ((AutoIncrementStringField)field).AssureUnicity(this._Operation._OperationProgressTraitment, this._Operation._SqlConnection, this.Table);
                }
                stringBuilder.Append(field.SafeValue(this._Operation._Environment, this._Operation._SqlConnection));
                stringBuilder.Append(", ");
            }

            stringBuilder = stringBuilder.Remove(stringBuilder.Length - 2, 2);
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        protected internal override void _WriteSql(
          Operation Operation,
          double Version,
          NoReturns NoReturns)
        {
            this._InitEnvironement(Operation);
            RenviNex.Replication.NoReturn NoReturn = new RenviNex.Replication.NoReturn(this, this.Table);
            if (this.TypeInstruction == RepCommon.TypeInstruction.ForceEdition)
            {
                this.WriteSqlReplicateur();
            }
            else
            {
                foreach (AutoCalCul autoCalCul in this._AutoCalCuls)
                {
                    autoCalCul.CalCul(this, NoReturns, Operation._EspaceOperation);
                }

                if (!this.RechercheNoInterne())
                {
                    this.GetUpdateMagicField(Operation, true, null, true);
                    this._ForceNoInterne(this._Fields.ReturnObject(this.ChampInterne()).Value);
                    // Convert.ToInt64 throws if the key value is not numeric, which stops the
                    // insert before _Execute.
                    NoReturn.No_Interne = Convert.ToInt64(this._Fields.ReturnObject(this.ChampInterne()).Value);
                }
                this._Execute();
            }
            this.TypeInstruction = RepCommon.TypeInstruction.ForceEdition;
            if (this.Instructions.Count != 0)
            {
                foreach (Instruction instruction in this.Instructions)
                {
                    instruction._WriteSql(Operation, Version, NoReturns);
                }
            }
            NoReturns.Add(NoReturn);
        }

        /// <summary>
        /// An existing key only logs a warning. When no row matches the unique fields, the row is
        /// inserted, and on a TLR daemon with _ForceUpdateMaster an update of the non-UField,
        /// non-key fields is queued. When a row matches, the incoming number is mapped to the value
        /// from _ReturnChampUnique, and on TLR an update is queued with that same string as its
        /// condition.
        /// </summary>
        protected void WriteSqlReplicateur()
        {
            this._ChangeNumeroKey();
            if (!this._Exist())
            {
                if (!this._ExistChampUnique())
                {
                    this._Execute();
                    if (this._Operation._Environment.Daemon.IsTLR && this._ForceUpdateMaster)
                    {
                        Fields Fields = new Fields();
                        foreach (Field field in (CollectionBase)this._Fields)
                        {
                            if (!(field is UField) && field.Champ != this._ChampInterne)
                            {
                                Fields.Add(field);
                            }
                        }
                        if (Fields.Count > 0)
                        {
                            string where = this._ReturnChampUnique(ref Fields);
                            var ins = new InstructionUpdate(this._Table, Fields, where);
                            ins.NewIdReplicateur();
                            this.AddUpdate(ins);
                        }
                    }
                }
                else
                {
                    Fields Fields = new Fields();
                    foreach (Field field in (CollectionBase)this._Fields)
                    {
                        if (!(field is UField) && field.Champ != this._ChampInterne)
                        {
                            Fields.Add(field);
                        }
                    }
                    if (Fields.Count > 0)
                    {
                        string ReturnChampUnique = this._ReturnChampUnique(ref Fields);
                        string valeurChamp = this._Fields.ValeurChamp(this._ChampInterne);
                        this._GestionMappage(valeurChamp, ReturnChampUnique);
                        if (this._Operation._Environment.Daemon.IsTLR)
                        {
                            var instruction = new InstructionUpdate(this._Table, Fields, ReturnChampUnique);
                            instruction.NewIdReplicateur();
                            this.AddUpdate(instruction);
                        }
                    }
                }
            }
            else
            {
                this._Operation._OperationProgressTraitment.Logs.Warning(new UEG_Exception(33554548, new object[] { this._Table, this._Fields.ValeurChamp(this._ChampInterne) }));
            }
        }

        protected bool RechercheNoInterne() => this.RechercheNoInterne(this.Table);

        /// <summary>
        /// True when Fields holds a non-empty value for that table's key column;
        /// ChargerMappage-style lookups are not involved, but ChampInterne throws for an unknown
        /// table.
        /// </summary>
        protected bool RechercheNoInterne(string autretable) => this._Fields.ValeurChamp(this.ChampInterne(autretable)) != "";
    }
}
