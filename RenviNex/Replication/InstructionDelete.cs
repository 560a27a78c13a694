/*
 * Deletes the row whose single key column equals Numero, after translating Numero through the
 * mappage chain, then runs child instructions and records a NoReturn for the table. The DELETE
 * runs on its own command rather than through _Execute, so its affected rows are neither counted
 * nor logged.
 */
using RepCommon;
using RepGestionSQL;
using System;
using System.Xml.Serialization;
using TemplateObjet;

namespace RenviNex.Replication
{
    public class InstructionDelete : Instruction
    {
        protected string _Numero = "";

        [XmlAttribute("Numero")]
        public string Numero
        {
            get => this._Numero;
            set => this._Numero = value;
        }

        public InstructionDelete()
        {
        }

        public InstructionDelete(string table, string Numero)
          : base(table)
        {
            this._Numero = Numero;
        }

        public override bool CompareTo(Instruction Instr) => AutoObject.StaticCompareTo(this, Instr) == 0;

        /// <summary>
        /// Relies on _ChampInterne set by _InitEnvironement; quotes in the number are doubled.
        /// </summary>
        protected internal override string _SqlQuery() => string.Format("DELETE FROM {0} WHERE {1} = '{2}'", this._Table, this._ChampInterne, this._Numero?.Replace("'", "''"));

        protected internal override void _WriteSql(
          Operation Operation,
          double Version,
          NoReturns NoReturns)
        {
            try
            {
                this._ErreurSiPasDeModif = false;
                this._InitEnvironement(Operation);
                RenviNex.Replication.NoReturn NoReturn = new RenviNex.Replication.NoReturn(this, this._Table);
                var cmd = this._Operation._SqlConnection.CreateCommand();
                // Deletes the row under the mapped number, so a row renumbered on this side is
                // still found.
                this._Numero = this._ReturnRNoInterne(this._ChampInterne, this._Numero, this.Table);
                cmd.CommandText = this._SqlQuery();
                cmd.ExecuteNonQuery();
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
            catch (Exception ex)
            {
                // Any failure, including one in a child, is rethrown with the DELETE text as its
                // message, and in that case the NoReturn is not added.
                throw new Exception(this._SqlQuery(), ex);
            }
        }
    }
}
