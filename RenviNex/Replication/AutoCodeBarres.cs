/*
 * Generates the next barcode for a new code row from a mask, kept above both the highest matching
 * code in the code table and the value stored in maxcodebarre. CalCul must run first: it derives
 * the step, length and format regex that CalculChampAuto reads, and registers the bounded SQL
 * lookup. Results are cached per mask, NUR, first type and licence in a static dictionary under
 * one lock, until ClearBuffer empties it.
 */
using System;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;
using logger;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace RenviNex.Replication
{
	[Serializable]
	public class AutoCodeBarres: AutoCalCul
	{
		public AutoCodeBarres()
			:base(false)
		{

		}

		public AutoCodeBarres(string Masque,params TTypeDeCode[] typeDeCode)
			:this()
		{
			_ChampAutoCalcul = "code";
			_Masque = Masque;
			foreach (TTypeDeCode t in typeDeCode)
			{
				_TypeDeCode.Add(t);
			}
		}

		decimal _Cpt = 1;
		int _TailleCode = 13;

		[XmlAttribute("Masque")]
		public string Masque { get { return _Masque; } set { _Masque = value; } }

		bool _Key = false;
		string _ControlFormat;
		protected List<TTypeDeCode> _TypeDeCode=new List<TTypeDeCode>();
		public List<TTypeDeCode> TypeDeCode
		{
			get { return _TypeDeCode; }
			set { _TypeDeCode = value; }
		}


		protected string _Masque="";


		protected internal override void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns,EspaceOperation espaceOperation)
		{
			// NUR 12 turns "2<id>___" into "20012___"; lowercasing first lets the placeholders
			// match in any case. A "<key>" becomes one more '_' and sets _Key.
			string Masque = _Masque.ToLower().Replace("<id>", string.Format("{0:0000}", InstructionInsert.NUR));

			if (Masque.IndexOf("<key>") >= 0)
			{
				_Key = true;
				Masque = Masque.Replace("<key>", "_");
			}

			_Cpt = 1;

			// Counts the characters after the last '_' to get the step: "20012_00" gives _Cpt =
			// 100, so values advance in that column and the trailing zeros stay.
			for (int i = Masque.Length - 1; i > 0; i--)
			{
				if (Masque[i] == '_')
					break; //on sort de la boucle dès qu'on rencontre le premier tiré
				_Cpt = _Cpt * 10;
			}
			_TailleCode = Masque.Length;

			_ControlFormat = Masque.Replace('_', '.').TrimStart('0');

			string CodeMin ;
			string WHERE;
			CodeMin = Masque.Replace('_', '0');


			WHERE = "";
			// Needs at least one code type: Substring(3) strips the leading " OR" and throws when
			// WHERE is empty.
			foreach (TTypeDeCode t in _TypeDeCode)
				WHERE = WHERE + string.Format(" OR c.type = '{0}'", (int)t);
			WHERE = WHERE.Substring(3);
			
			// Codes are searched below the mask filled with 9. For "20012___" the range is
			// [20012000, 20012999), and GREATEST/COALESCE return 20012000 when no code is lower.
			SetSQLAutoCalcul(string.Format("SELECT GREATEST(COALESCE(MAX(CAST(c.code AS numeric)), '{1}'), '{1}') FROM code AS c WHERE ({2}) AND CAST(c.code AS numeric) < '{0}'", Masque.Trim().TrimStart('0').Replace('_', '9'), CodeMin.Trim().TrimStart('0'),WHERE), "code");
			
			base.CalCul(InstructionInsert, NoReturns, espaceOperation);
		}


		private static object ObjSync = new object();
		private static Dictionary<string,string> _MaxCodeBarre=new Dictionary<string,string>();


		protected override string CalculChampAuto(InstructionInsert InstructionInsert)
		{
			lock (ObjSync)
			{
				try
				{
					string Key = string.Format("{0}-{1}-{2}-{3}",_Masque, InstructionInsert.NUR, (int)_TypeDeCode[0],InstructionInsert._Operation._Environment.Daemon.Licence.LicenceID);

					Regex r = new Regex(_ControlFormat);

					string maxTrouver="";
					string maxCodePostgre="";

					if (!_MaxCodeBarre.ContainsKey(Key))
					{
						maxTrouver = base.CalculChampAuto(InstructionInsert); //retourne le max de code dans la table code

						maxCodePostgre = CodeMaximum(InstructionInsert);

						// The stored maximum wins only if it matches the mask format and compares
						// greater as a string. An empty one becomes null, which later flags the
						// maxcodebarre record for insertion; on a cache hit it stays "" and the
						// flag is false.
						if (maxCodePostgre != null && maxCodePostgre != "")
						{
							if (r.IsMatch(maxCodePostgre) )
							{
								if (maxTrouver.CompareTo(maxCodePostgre) < 0)
									maxTrouver = maxCodePostgre;
							}


						}
                        else
                            maxCodePostgre= null;
						
					}
					else
						maxTrouver = _MaxCodeBarre[Key];

					string Return = "";

					if (_Key)
					{
						// Dividing by 10 drops the previous key digit before the step is added;
						// the value is padded to one digit less than the mask before
						// Ean13.CalculEan.
						decimal Valeur = Math.Truncate(Convert.ToDecimal(maxTrouver) / 10) + _Cpt;
						Return = Ean13.CalculEan(string.Format("{0:d" + (_TailleCode - 1).ToString() + "}", Convert.ToInt64(Valeur))).TrimStart('0').Trim();
					}
					else
					{
						// Without a key, 20012000 + 1 gives "20012001", padded to the mask length
						// and then trimmed of leading zeros.
						decimal Valeur = Convert.ToDecimal(maxTrouver) + _Cpt;
						Return = string.Format("{0:d" + _TailleCode.ToString() + "}", Convert.ToInt64(Valeur)).TrimStart('0').Trim();
					}



					// 20012999 + 1 gives "20013000", which no longer matches "20012..."; this
					// exception, like any failure here, leaves wrapped by the catch below, and the
					// cache is not updated.
					if (!r.IsMatch(Return))
					{
						//on a depassé le max de nombre de chiffres disponibles
						throw new UEG_Exception(16777260);
					}

					EnregistreMaxCode(Return, InstructionInsert,(maxCodePostgre == null));

					if (!_MaxCodeBarre.ContainsKey(Key))
						_MaxCodeBarre.Add(Key, Return);
					else
						_MaxCodeBarre[Key] = Return;

					return Return;
				}
				catch (Exception e)
				{
					throw new UEG_Exception(e, 16777259);
				}

			}

		}

		protected string CodeMaximum(InstructionInsert InstructionInsert)
		{
			string Query="";
			
			try
			{
     			IDbCommand Cmd = InstructionInsert._Operation._SqlConnection.CreateCommand();

				Query = string.Format("SELECT max_code FROM maxcodebarre WHERE type = '{0}'", (int)_TypeDeCode[0]);

				Cmd.CommandText = Query;

				string Max_code= (string)Cmd.ExecuteScalar();

				if (Max_code == null)
					Max_code = "";

				Max_code = Max_code.TrimStart('0').Trim();

				return Max_code;

			}
			catch (Exception e)
			{
				throw new UEG_Exception(e, 0, Query);
			}
		}

		/// <summary>
		/// Keyed by the raw mask in the operation space: the first call creates the maxcodebarre
		/// entry with its type and Insert flag, and later calls only replace Max.
		/// </summary>
		protected void EnregistreMaxCode(string MaxCode, InstructionInsert InstructionInsert,bool Insert)
		{
			if (!InstructionInsert._Operation._EspaceOperation._DicInfoCodeMax.ContainsKey(_Masque))
			{
				Operation.InfoTableMax I = new Operation.InfoTableMax();
				I.Max = MaxCode;
				I.Table = "maxcodebarre";
				I.Type = (int)_TypeDeCode[0];
				I.Insert = Insert;
				
				InstructionInsert._Operation._EspaceOperation._DicInfoCodeMax.Add(_Masque, I);
			}
			else
				InstructionInsert._Operation._EspaceOperation._DicInfoCodeMax[_Masque].Max = MaxCode;
		}

		
		public static void ClearBuffer()
		{
			lock (ObjSync)
			{
				_MaxCodeBarre.Clear();
			}

		}


	}
}
