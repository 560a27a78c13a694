/*
 * Inserts one link row only when no row with the same foreign-key values exists yet.
 * _InitEnvironement lists the table's upward relations as pairs of column and foreign table.
 * _WriteSql remaps keys, resolves magic fields in Post mode, counts the rows that match the
 * non-empty key columns, and runs the INSERT only when the count is zero. A table with no upward
 * relation throws 16777348.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using logger;
using System.Xml.Serialization;
using RepCommon;
using RenviNex;

namespace RenviNex.Replication
{
	//Liens Magic n'ont pas de DNRAM, DNR_Local
	public class InstInsertLienMagic : InstructionIU
	{
		/// <summary>
		/// Par precaution on garde NoFC, NoFC qui n'a plus sa raison d'etre ne sera supprimé que dans la prochaine maj.
		/// </summary>
		public bool NoFC;

		public InstInsertLienMagic()
		{
		}

		public InstInsertLienMagic(string table, Field[] fields, bool nofc = false)
			: base(table, fields)
		{
			NoFC = nofc;
		}

		public InstInsertLienMagic(string table, Fields fields, bool nofc = false)
			: base(table, fields)
		{
			NoFC = nofc;
		}

		protected internal override string _SqlQuery()
		{
			string strFields = "";
			foreach (Field field in _Fields)
			{
				strFields += field.Champ + ", ";
			}
			strFields = strFields.TrimEnd(new char[] { ',', ' ' });

			string strValues = "";
			foreach (Field field in _Fields)
			{
				strValues += field.SafeValue(_Operation._Environment, _Operation._SqlConnection) + ", ";
			}
			strValues = strValues.TrimEnd(new char[] { ',', ' ' });
			string q = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _Table, strFields, strValues);

			return q;
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{ 
			_InitEnvironement(Operation);
			NoReturn NoRetour = new NoReturn(this, Table);

			_ChangeNumeroKey();
			string strSql = "";
			// Starts false so the count check always runs. It becomes true only when no matching
			// row is found.
			bool isempty = false;
			try
			{
				if (TypeInstruction == TypeInstruction.Post)
				{
					GetUpdateMagicField(Operation, false, null);
				}

				if (_ChampControl.Count == 0)
				{
					throw new UEG_Exception(16777348, _Table);
				}
				if (!isempty)
				{
					string condition = "";
					// usedField keeps a column from being repeated when two relations use it. A
					// null key value becomes col = ''.
					HashSet<string> usedField = new HashSet<string>();
					foreach (Cle cleF in _ChampControl)
					{
						string ChampKeys = _Fields.ValeurChamp(cleF[0]);
						if (ChampKeys != "" && !usedField.Contains(cleF[0]))
						{
							usedField.Add(cleF[0]);
							condition += " AND " + cleF[0] + " = '" + (ChampKeys == null ? null : ChampKeys.Replace("'", "''")) + "'";
						}
					}
					// Cuts four characters from the leading " AND ". Fields no_a=3 and no_b=7 give
					// " no_a = '3' AND no_b = '7'". If every key value is empty the condition is
					// empty, Substring throws, and the catch wraps the error.
					condition = condition.Substring(("AND"+" ").Length);

					IDbCommand command = _Operation._SqlConnection.CreateCommand();
					strSql = string.Format("SELECT count(*) FROM {0} WHERE {1}", Table, condition);
					command.CommandText = strSql;
					if ((long)Convert.ToInt64(command.ExecuteScalar()) == 0)
					{
						isempty = true;
					}
				}
			}
			catch (Exception ex)
			{
				throw new UEG_Exception(ex, 0, strSql);
			}
			// The insert runs outside the try, so its errors are not wrapped with the count query.
			if (isempty)
			{
				_Execute();
			}

			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(NoRetour);
		}

		/// <summary>
		/// Same control-key rebuild as InstBlockLienMagic, with the Cle built from a two-item
		/// array.
		/// </summary>
		protected override void _InitEnvironement(Operation Operation)
		{
			_Operation = Operation;
			InfoTable ITable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(_Table);
			_ChampControl.Clear();
			foreach (DescriptionRelation relations in ITable.RelationMontante)
			{
				_ChampControl.Add(new Cle(new[] { ITable.Champs[relations.Index[0]].Nom, relations.ForeignTable }));
			}
		}
	}
}
