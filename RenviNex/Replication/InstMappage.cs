/*
 * Adds a row to the mappage table only when no row with identical values exists, and then passes
 * vno_interne, rno_interne and nomtable to _GestionMappage. _SqlQuery builds the plain INSERT over
 * every field. The overridden _InitEnvironement builds the control keys from the table schema.
 */
using System;

namespace RenviNex.Replication
{
	public class InstMappage : InstructionIU
	{
		public InstMappage() : base() { }
		public InstMappage(Field[] fields)
			: base("mappage",fields) { }
		public InstMappage(Fields fields)
			: base("mappage", fields) { }
		protected internal override string _SqlQuery()
		{
			string Fields = "";
			foreach (Field f in this._Fields)
			{
				Fields += f.Champ + ", ";
			}
			Fields = Fields.TrimEnd(new char[] { ',', ' ' });

			string Values = "";
			foreach (Field f in this._Fields)
			{
				Values += f.SafeValue(this._Operation._Environment, this._Operation._SqlConnection,false) + ", ";
			}
			Values = Values.TrimEnd(new char[] { ',', ' ' });
			return String.Format("INSERT INTO {0} ({1}) VALUES ({2})", this._Table, Fields, Values);
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			this._InitEnvironement(Operation);
			NoReturn nr = new NoReturn(this, this.Table);
			string StrReq = "";
			bool ok = false;
			try
			{
				String Condition = "";
				foreach (Field f in this._Fields)
				{
					Condition += String.Format(" AND {0} = '{1}'", f.Champ, (f.Value ?? "").Replace("'", "''"));
				}
				// Drops the leading " AND" of the first clause. With no fields, Substring throws,
				// and the exception is rethrown below as a UEG_Exception.
				Condition = Condition.Substring(4);

				System.Data.IDbCommand _SqlComand = this._Operation._SqlConnection.CreateCommand();
				StrReq = String.Format("SELECT count(*) FROM {0} WHERE {1}", this.Table, Condition);
				_SqlComand.CommandText = StrReq;
				if (System.Convert.ToInt64(_SqlComand.ExecuteScalar()) == 0)
				{
					ok = true;
				}
			}
			catch (Exception err)
			{
				throw new logger.UEG_Exception(err, 0, StrReq);
			}
			if (ok)
			{
				this._GestionMappage(this._Fields.ReturnObject("vno_interne").Value,
									 this._Fields.ReturnObject("rno_interne").Value,
									 this._Fields.ReturnObject("nomtable").Value);
			}

			this.TypeInstruction = RepCommon.TypeInstruction.Memoire;
			NoReturns.Add(nr);
		}

		/// <summary>
		/// Rebuilds _ChampControl from scratch for each upward relation of the table, pairing the
		/// name of the relation's first column with its foreign table. Clearing first stops a
		/// repeated call from adding the keys twice.
		/// </summary>
		protected override void _InitEnvironement(Operation Operation)
		{
			this._Operation = Operation;
			RepCommon.InfoTable itable = this._Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(this._Table);
			this._ChampControl.Clear();
			foreach (RepCommon.DescriptionRelation dr in itable.RelationMontante)
			{
				this._ChampControl.Add(new Cle(itable.Champs[dr.Index[0]].Nom, dr.ForeignTable));
			}
		}
	}
}
