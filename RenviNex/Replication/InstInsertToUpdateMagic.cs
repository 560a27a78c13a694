/*
 * Inserts a row, or updates the existing one when a row already matches its unique fields or its
 * LocalKeys. In Replica mode it remaps keys and inserts only when neither a unique match nor its
 * internal number exists. In Post mode it runs the calculations, resolves magic fields, and then
 * chooses between insert and update. When the match has another internal number, the mapping is
 * recorded and, in Post mode, the magic dictionary is pointed at that row. Updates are sent to the
 * primary key through SqlQueryUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using logger;
using System.Xml.Serialization;
using RepCommon;
using RenviNex;

namespace RenviNex.Replication
{
	/// <summary>
	/// Permet d'inserer une table si le tuple n'existe pas sinon on la met à jour.
	/// </summary>
	public class InstInsertToUpdateMagic : InstructionInsert
	{
		/// <summary>
		/// Lowercased by the constructors. The array is stored by reference, so the caller's array
		/// is lowercased too.
		/// </summary>
		public string[] LocalKeys;

		public InstInsertToUpdateMagic()
		{
		}

		public InstInsertToUpdateMagic(string table, Field[] fields)
			: base(table, fields)
		{
		}

		public InstInsertToUpdateMagic(string table, Fields fields)
			: base(table, fields)
		{
		}

		public InstInsertToUpdateMagic(string table, Fields fields, params AutoCalCul[] AutoCalCul)
			: base(table, fields, AutoCalCul)
		{
		}

		public InstInsertToUpdateMagic(string table, Field[] fields, params AutoCalCul[] AutoCalCul)
			: base(table, fields, AutoCalCul)
		{
		}
		public InstInsertToUpdateMagic(string table, string[] Keys, Field[] fields)
			: base(table, fields)
		{
			LocalKeys = Keys;
			for (int i = 0; i < LocalKeys.Length; i++)
			{
				LocalKeys[i] = LocalKeys[i].ToLower();
			}
		}

		public InstInsertToUpdateMagic(string table, string[] Keys, Fields fields)
			: base(table, fields)
		{
			LocalKeys = Keys;
			for (int i = 0; i < LocalKeys.Length; i++)
			{
				LocalKeys[i] = LocalKeys[i].ToLower();
			}
		}

		/// <summary>
		/// The SET list covers every field, and the WHERE clause comes from the primary key through
		/// GetKey and SqlKey. When SqlKey returns true, the last five characters are cut. With no
		/// key found, the result is an empty string.
		/// </summary>
		public virtual string SqlQueryUpdate()
		{
			StringBuilder strFields = new StringBuilder();
			foreach (Field field in _Fields)
			{
				field.SafeValue(strFields, _Operation._Environment, _Operation._SqlConnection);
				strFields.Append(", ");
			}
			strFields = strFields.Remove(strFields.Length - 2, 2);

			StringBuilder strWhere = new StringBuilder();

			InfoTable infoTable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(_Table);
			Cle cles = GetKey(infoTable.ClePrimaire, infoTable, false);
			if (cles != null)
			{
				if (SqlKey(strWhere, cles))
				{
					strWhere = strWhere.Remove(strWhere.Length - 5, 5);
				}
				return string.Format("UPDATE {0} SET {1} WHERE {2}", _Table, strFields.ToString(), strWhere.ToString());
			}
			return "";
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);

			NoReturn NoRetour = new NoReturn(this, _Table);
			if (TypeInstruction == TypeInstruction.Replica)
			{
				_ChangeNumeroKey();
				string No_Interne = _Fields.ValeurChamp(_ChampInterne);
				// Inserts only when neither the unique values nor this internal number exist, and
				// returns that number in NoRetour.
				if (!_ExistChampUnique() && !_Exist(No_Interne))
				{
					if (ChampInterne() != "")
					{
						NoRetour.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
						_Fields.Add(new Field(ChampInterne(), NoRetour.No_Interne.ToString()));
					}
					_Execute();
				}
				else
				{
					// Finds the number of the existing row, falling back to the row's own number
					// when none is found. For example, incoming 120 with a match on 45 records the
					// mapping 120→45 and updates row 45.
					string UChamp = "";
					if (ChampInterne() != "")
					{
						if (LocalKeys == null)
							UChamp = _ReturnChampUnique();
						else
							UChamp = _ReturnChampUnique(LocalKeys);

						string No_InterneUnique = _Fields.ValeurChamp(_ChampInterne);
						if (UChamp == "")
							UChamp = No_InterneUnique;

						if (UChamp != No_InterneUnique)
							_GestionMappage(No_InterneUnique, UChamp);

						NoRetour.No_Interne = Convert.ToInt64(UChamp);
						_Fields.Add(new Field(ChampInterne(), NoRetour.No_Interne.ToString()));
					}
					_Execute(SqlQueryUpdate());
				}
			}
			else
			{
				foreach (AutoCalCul autoCal in _AutoCalCuls)
				{
					autoCal.CalCul(this, NoReturns,Operation._EspaceOperation);
				}
				GetUpdateMagicField(Operation, false, null);
				// When LocalKeys is set, this always takes the else branch. If no row matches,
				// UChamp stays "" and a non-empty ChampInterne still leads to a plain insert.
				if (!_ExistChampUnique() && LocalKeys == null)
				{
					AvantCreation();
					GetUpdateMagicField(Operation, true, null);
					_Execute();
				}
				else
				{
					string UChamp = "";
					if (ChampInterne() != "" || LocalKeys != null)
					{
						if (LocalKeys == null)
							UChamp = _ReturnChampUnique();
						else
							UChamp = _ReturnChampUnique(LocalKeys);

						if (UChamp != "")
						{
							Field field = _Fields.ReturnObject(_ChampInterne);
							if (field == null)
							{
								_Fields.Add(new Field(_ChampInterne, UChamp));
								field = _Fields.ReturnObject(_ChampInterne);
							}
							else
								field.Value = UChamp;

							// Registers or updates the magic id with the found number, so later
							// instructions that use the same MagicID resolve to the existing row.
							MagicField ReturnMagic = field as MagicField;
							if (ReturnMagic != null)
							{
								if (!Operation._EspaceOperation._DicMagic.ContainsKey(ReturnMagic.MagicID))
									Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(ReturnMagic.MagicID, ReturnMagic.Value,true));
								else
									Operation._EspaceOperation._DicMagic[ReturnMagic.MagicID].Valeur = UChamp;
							}
						}
					}
					GetUpdateMagicField(Operation, true, null);
					if (UChamp == "" && ChampInterne() != "")
					{
						_Execute();
					}
					else
					{
						_Execute(SqlQueryUpdate());
					}
				}
			}

			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(NoRetour);
		}

		/// <summary>
		/// Empty hook, called only before a Post-mode insert and before the second magic
		/// resolution.
		/// </summary>
		protected virtual void AvantCreation()
		{
		}
	}
}
