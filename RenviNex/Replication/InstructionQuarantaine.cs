/*
 * Puts one row into quarantine by setting its quarantaine column to a TypeQuarantaine value
 * instead of deleting it, after translating the sent number into the local internal number.
 */
using System;
using System.Data;
using TemplateObjet;
using logger;
using RepCommon;
using System.Xml.Serialization;
using System.ComponentModel;


namespace RenviNex.Replication
{
	public class InstructionQuarantaine : InstructionDelete
	{
		public InstructionQuarantaine()
		{
		}
		public InstructionQuarantaine(string table, string Numero, TypeQuarantaine Quarantaine)
            : base(table, Numero)
		{
			_Quarantaine = Quarantaine;
		}


        protected TypeQuarantaine _Quarantaine = TypeQuarantaine.QUARANTAINE;

        [DefaultValue(TypeQuarantaine.QUARANTAINE)]
        [XmlAttribute("TQuarantaine")]
        public TypeQuarantaine Quarantaine
        {
            get { return _Quarantaine; }
            set { _Quarantaine = value; }
        }

		protected internal override string _SqlQuery()
		{
            // Single quotes in the number are doubled so it stays inside the quoted literal; a
            // null number formats as empty.
            return string.Format("UPDATE {1} SET quarantaine = {0} WHERE {2} = '{3}'", (int)_Quarantaine, _Table, _ChampInterne, _Numero?.Replace("'", "''"));
		}

		protected internal override void _WriteSql(Operation Operation,double Version, NoReturns NoReturns)
		{
			string Query="";
			try
			{
				_InitEnvironement(Operation);

				NoReturn R = new NoReturn(this, _Table);
                System.Data.IDbCommand Cmd = _Operation._SqlConnection.CreateCommand();

				// The sent number is replaced by its local counterpart before _SqlQuery reads it.
				_Numero = _ReturnRNoInterne(_ChampInterne, _Numero, Table,null);

				Cmd.CommandText=_SqlQuery();
				// When no row matches, only a warning is logged, so the quarantine is skipped and
				// the child instructions still run.
				if (Cmd.ExecuteNonQuery() == 0)
                    _Operation._OperationProgressTraitment.Logs.Warning(@"Numéro {1} n'existe pas dans la table {0}. La quarantaine est ignorée.", _Table, _Numero);

				TypeInstruction = TypeInstruction.INCREMENTALE;

				if (Instructions.Count != 0)
				{
					foreach (Instruction I in Instructions)
					{
						I._WriteSql(Operation,Version, NoReturns);
					}
				}
				NoReturns.Add(R);
			}
			catch (Exception e)
			{
				throw new UEG_Exception(e, 0, Query);
			}

		}



	}
}
