/*
 * Computes an automatic number for a row being inserted, counted separately for each table, each
 * value of a reference column and each calendar year of a date column. The stored value keeps the
 * row's NUR in its low 14 bits (mask 16383) and a counter in the bits above, so each new number is
 * the previous highest plus 16384. CalCul prepares the SQL that finds the highest existing number
 * in the database. CalculChampAuto asks the base class for the first number of a key, then counts
 * further numbers in memory.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using RepCommon;
using TemplateObjet;

namespace RenviNex.Replication
{
	/// <summary>
	/// Description résumée de AutoNumFacture.
	/// </summary>
	[Serializable]
	public class AutoNumFacture : AutoCalCul
	{
		public string ChampDate
		{
			get
			{
				return this._ChampDate;
			}
			set
			{
				this._ChampDate=value;
			}
		}

		[XmlAttribute("Ref")]
		public string No_Ref
		{
			get
			{
				return this._No_Ref;
			}
			set
			{
				this._No_Ref=value;
			}
		}

		protected string _ChampDate="";
		protected string _No_Ref="";
		public AutoNumFacture():base(true)
		{


		}

		public AutoNumFacture(string ChampAutoCalcul, string No_Ref,string ChampDate):this()
		{
			this._ChampAutoCalcul=ChampAutoCalcul;
			this._No_Ref=No_Ref;
			this._ChampDate=ChampDate;
		}
 
		/// <summary>
		/// The SQL keeps only rows whose low 14 bits equal the NUR, then adds 16384 + NUR to the
		/// highest upper part. With NUR 5, an empty table gives 16389, and a table whose highest
		/// value is 16389 gives 32773. The '{0}' and '{1}' remain literal placeholders in the SQL,
		/// in the same order as the reference and date field names listed in _SQLReference.
		/// </summary>
		protected internal override void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
		{

			this.SetSQLAutoCalcul(String.Format("SELECT CASE WHEN max({2} & ~{0}) + {3} is null THEN {1} ELSE max({2} & ~{0})+ {1} END FROM {4} WHERE ({2} & {0} = {3}) AND {5} = {6} AND date_part('years', {7}) = date_part('years', timestamp {8})",16383L,16384L + InstructionInsert.NUR,this._ChampAutoCalcul, InstructionInsert.NUR, InstructionInsert.Table, this._No_Ref,"'{0}'",this._ChampDate,"'{1}'"),InstructionInsert.Table);
			this._SQLReference = new string[] {this._No_Ref,this._ChampDate};
						
 			base.CalCul(InstructionInsert,NoReturns, espaceOperation);
			
		}

		protected override string CalculChampAuto(InstructionInsert InstructionInsert)
		{
			// Only the first number for a given table, NUR, reference value, licence and year
			// comes from the base calculation. Later inserts in the same operation space reuse the
			// cached value.
			string key=string.Format("{0}-{1}-{2}-{3}-{4}",InstructionInsert.Table,InstructionInsert.NUR,InstructionInsert.Fields.ReturnObject(this._No_Ref).Value,InstructionInsert._Operation._Environment.Daemon.Licence.LicenceID,StringSQL.FromSQLDateTime(InstructionInsert.Fields.ReturnObject(this._ChampDate).Value).Year);
			if (!InstructionInsert._Operation._EspaceOperation._MaxCode.ContainsKey(key))
			{
				string Res=base.CalculChampAuto(InstructionInsert);
				InstructionInsert._Operation._EspaceOperation._MaxCode.Add(key,Convert.ToInt64(Res));
				return Res;

			}
			else
			{
				// One counter step is 16384, so a cached 16389 becomes 32773 and the NUR bits stay
				// unchanged.
				long Res=InstructionInsert._Operation._EspaceOperation._MaxCode[key]+16384L;
				
				InstructionInsert._Operation._EspaceOperation._MaxCode[key]=Res;
				return Res.ToString();
			}
		}
	}
}
