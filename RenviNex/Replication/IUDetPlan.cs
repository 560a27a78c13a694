using System;
using System.Data;
using RepGestionSQL;
using RenviNex.Item;


namespace RenviNex.Replication
{
	//Action INSERT
	
	public class IUDetPlan: InstructionInsert 
	{
		#region IUDetPlan
		/// <summary> 
		/// Constructeur d'insertion ou de mise à jour d'une ligne.
		/// </summary>
		public IUDetPlan() : base()
		{
		}

		/// <summary> 
		/// Constructeur d'insertion ou de mise à jour d'une ligne. With Field[] Fields/Value.
		/// </summary>
		public IUDetPlan(Field[] fields) : base("detplan",fields)
		{
		}

		///<summary/> Constructeur d'insertion ou de mise à jour d'une ligne. With Fields/Value.
		public IUDetPlan(Fields fields) : base("detplan",fields)
		{
		}
		
		/// <summary>
		/// Ecriture de requête SQL Interne.
		/// </summary>
		/// <param name="Operation">Operation de l'action</param>
		/// <param name="Version">Version en cours</param>
		/// <param name="NoReturns">System.Collectiosn.ArrayList -> NoReturn</param>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns) 
		{			
			
			this._InitEnvironement(Operation);

			NoReturn _NoReturn = new NoReturn(this, this.Table);

			string wheresql = "";
			foreach (Field objField in this.Fields)
			{
				// Every field whose name starts with no_, in any case, counts as a key for the
				// existing-row lookup.
				if (objField.Champ.Substring(0, 3).ToLower()=="no_")
				{
					wheresql += " AND " + QuoteIdentifier(objField.Champ) + " = '" + (objField.Value ?? "").Replace("'", "''") + "'";
				}
			}
			// With no key field nothing is written at all, yet the NoReturn is still recorded
			// below.
			if(wheresql.Length>0)
			{
				// Drops the leading " AND " (five characters), so " AND \"no_a\" = '1'" becomes
				// "\"no_a\" = '1'".
				wheresql = wheresql.Substring(5);

				//On test si il existe déja dans la table un item ayant ces même clés, si oui on transforme l'instruction en un update.
				IDbCommand cmd = _Operation._SqlConnection.CreateCommand();
				cmd.CommandText = "SELECT COUNT(*) FROM detplan WHERE " + wheresql;

				if(Convert.ToInt32(cmd.ExecuteScalar()) == 0 )
				{
					base._WriteSql(Operation, Version , NoReturns);
				}
				else
				{
					Fields fieldss = new Fields();
					int index = 0;
					wheresql = "";
					foreach (Field field in this.Fields)
					{
						if (field.Champ.Substring(0, 3).ToLower()=="no_")
						{
							// The index counts only key fields, so {n} matches the position of
							// that field in fieldss.
							wheresql += " AND " + QuoteIdentifier(field.Champ) + " = '{" + index.ToString() + "}'";
							index ++;
							fieldss.Add(field);
						}
					}
					wheresql = wheresql.Substring(5);

					InstructionUpdateWithCondition iu = new InstructionUpdateWithCondition(this._Table,this.Fields.ToArray(),wheresql,fieldss.ToArray());
					iu.NewIdReplicateur();
					iu._WriteSql(Operation, Version , NoReturns);
				}
			}

			NoReturns.Add(_NoReturn);
		}

		private static string QuoteIdentifier(string name)
		{
			// Lowercases and doubles embedded quotes, so No_Plan gives "no_plan".
			return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
		}
		#endregion
	}
}
