/*
 * Replaces a block of link rows, where each row is its own Fields set. A write remaps the keys of
 * every row, resolves magic fields per row in Post mode, deletes existing rows by the NomNoDelele
 * column, and then runs one INSERT per row. Helpers read the current row through _Fields, so each
 * row is assigned to _Fields before they are called. A Replica write on a TLR daemon queues a copy
 * of the whole block unless StopCascade was called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using System.Xml.Serialization;
using RepCommon;
using RenviNex;

namespace RenviNex.Replication
{
	/// <summary>
	/// - 'InstBlockLien' peut contenir un autoblock mais pour gérer les liens Magic il faut une requete par ligne.
	/// </summary>
	public class InstBlockLienMagic : InstructionIU, IInstructionCascade
	{
		protected List<Fields> _ListFields = new List<Fields>();//Liste des lignes

		/// <summary>
		/// Nom du champ No_No_Delete 
		/// </summary>
		public string NomNoDelele
		{
			get { return _NomNoDelele; }
			set { _NomNoDelele = value; }
		}
		protected string _NomNoDelele = "";

		/// <summary>
		/// Liste des Fields (Chaque Fields contient une ligne)
		/// </summary>
		[XmlArray("lFs")]
		[XmlArrayItem("lFd")]
		public List<Fields> ListFields
		{
			get { return _ListFields; }
		}

		/// <summary>
		/// Permet de gérer ou non la cascade
		/// Important dans le cas des CU
		/// </summary>
		public bool MAJUpdate = true;

		public InstBlockLienMagic()
		{
		}

		/// <summary>
		/// Copies each inner array into a new Fields. A null outer array leaves the block empty,
		/// and the base class receives no fields.
		/// </summary>
		public InstBlockLienMagic(string table, Field[][] ListFields, string NomNoDelele)
			: base(table, (Field[])null)
		{
			_NomNoDelele = NomNoDelele;

			if (ListFields != null)
			{
				foreach (Field[] fields in ListFields)
				{
					Fields nFields = new Fields();
					foreach (Field fi in fields)
					{
						nFields.Add(fi);
					}
					_ListFields.Add(nFields);
				}
			}
		}

		public InstBlockLienMagic(string table, Fields[] ListFields, string NomNoDelele)
			: base(table, (Fields)null)
		{
			_NomNoDelele = NomNoDelele;
			if (ListFields != null)
				foreach (Fields fields in ListFields)
				{
					_ListFields.Add(fields);
				}
		}

		/// <summary>
		/// Builds the INSERT from the current row in _Fields. Column names and values come from two
		/// passes over the same collection, so their order matches.
		/// </summary>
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
			return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _Table, strFields, strValues);
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);

			_ErreurSiPasDeModif = false;
			NoReturn NoRetour = new NoReturn(this, Table);

			// _ChangeNumeroKey works on _Fields, so each row is assigned in turn. After the loop,
			// _Fields holds the last row.
			foreach (Fields field in _ListFields)
			{
				_Fields = field;
				_ChangeNumeroKey();
			}

			string NoDelete = "";
			string strSql = "";
			try
			{
				if (TypeInstruction == TypeInstruction.Post)
				{
					foreach (Fields field in _ListFields)
					{
						GetUpdateMagicField(Operation, false, field);
					}
				}
				// The last non-empty NomNoDelele value wins. For example, rows with "", "17" and
				// "17" give DELETE … WHERE col = 17, with the value left unquoted. If no row has a
				// value, nothing is deleted.
				foreach (Fields field in _ListFields)
				{
					string temp = field.ValeurChamp(_NomNoDelele);
					if (temp != null && temp != "")
						NoDelete = temp;
				}
				if (NoDelete != "")
				{
					strSql = string.Format("DELETE FROM {0} WHERE {1} = {2}", _Table, _NomNoDelele, NoDelete);
					_Execute(strSql);
				}
				foreach (Fields field in _ListFields)
				{
					_Fields = field;
					strSql = _SqlQuery();

					_Execute(strSql);
				}

				// The cascade copy is built from the rows that were already remapped, keeps the
				// same DNRAM and gets a new replicator id.
				if (TypeInstruction == TypeInstruction.Replica && _Operation._Environment.Daemon.IsTLR && MAJUpdate)
				{
					InstBlockLienMagic trigger =
						new InstBlockLienMagic(_Table, _ListFields.ToArray(), _NomNoDelele);
					trigger.DNRAM = DNRAM;
					trigger.NewIdReplicateur();
					AddUpdate(trigger);
				}
			}
			catch (Exception ex)
			{
				// Any failure is rethrown with the SQL last tried, so the statement that failed
				// can be identified.
				throw new UEG_Exception(ex, 0, strSql);
			}
			TypeInstruction = TypeInstruction.Replica;

			NoReturns.Add(NoRetour);
		}

		/// <summary>
		/// Rebuilds the control keys from the table schema's upward relations. Each key pairs the
		/// relation's first column name with its foreign table. The list is cleared first so
		/// repeated writes do not add duplicates.
		/// </summary>
		protected override void _InitEnvironement(Operation Operation)
		{
			_Operation = Operation;
			InfoTable ITable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(_Table);
			_ChampControl.Clear();
			foreach (DescriptionRelation relations in ITable.RelationMontante)
			{
				_ChampControl.Add(new Cle(ITable.Champs[relations.Index[0]].Nom, relations.ForeignTable));
			}
		}

		public void StopCascade()
		{
			MAJUpdate = false;
		}

		public bool DoCascade()
		{
			return MAJUpdate;
		}

		public void SetReplicateurInstruction()
		{
			TypeInstruction = TypeInstruction.Replica;
		}

		public Instruction GetInstruction()
		{
			return this;
		}
	}
}
