using System;
using System.Collections.Generic;
using System.Data;
using logger;
using RepCommon;
using RepGestionSQL;
using LoadResources;
using RenviNex.SQLDataManagement;
using System.Xml;

namespace RenviNex.Replication
{
	/// <summary>
	/// Applies one sale to a card's counters, handling group accounts that share counters and
	/// floating points that are consumed by batch.
	/// </summary>
	public class InstMajCarte: InstructionIU 
	{
		// # INSTRUCTION DATABASE # //
		#region InstMajCarte

		/// <summary> Nombre de passage à mettre à jour </summary>
		private int _N_Passage = 0;

		/// <summary> Nombre de point à mettre à jour </summary>
		private int _N_Point = 0;

		/// <summary>
		/// ModeBonus is the modulus for cptbonus; 0 resets cptbonus to 0 instead of accumulating.
		/// </summary>
		private int _CptBonus = 0;
		private int _ModeBonus = 0;

		/// <summary> Nombre d'article à mettre à jour </summary>
		private int _N_Article = 0;

		/// <summary> Montant de la vente à mettre à jour </summary>
		private decimal _Vente = 0;

		/// <summary> Total Nombre de passage à mettre à jour </summary>
		private int _TotalPassage = 0;

		/// <summary> Total Nombre d'article à mettre à jour </summary>
		private int _TotalArticle = 0;

		/// <summary> Total Montant de la vente à mettre à jour </summary>
		private decimal _TotalVente = 0;

		/// <summary> Montant des cadeaux </summary>
		private decimal _MontantCadeaux = 0;

		/// <summary>
		/// Permet de savoir si la date de validité de la carte doit être modifié
		/// </summary>
		private bool _ModifDateValidite = false;

		/// <summary>
		/// Nombre de jour avant fin de la validité
		/// </summary>
		private int _NBJour = 0;

		/// <summary> Date de la vente à mettre à jour </summary>
		private DateTime _Date_Vte = DateTime.MinValue;

		/// <summary> Est-ce que la date est fix </summary>
		private bool _IsDateFix = false;

		/// <summary> Date dans le cas d'une date fixe </summary>
		private DateTime _DateFix = DateTime.MinValue;

		/// <summary> Numéro de la ligne exclus </summary>
		private string _No_LigVteExcud = "0";
		/// <summary>
		/// When true, the counters are replaced instead of incremented, but only if the card has
		/// already expired on the sale date.
		/// </summary>
		private bool _Reset = false;

		///<summary/> Représente la date de la vente à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("DateVte")]
		public DateTime Date_Vte
		{
			get{return _Date_Vte;}
			set{_Date_Vte = value;}
		}
		///<summary/> Représente la validité de la date de la vente à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("Reset")]
		public bool Reset
		{
			get{return _Reset;}
			set{_Reset = value;}
		}
		///<summary/> Représente si la date de fin de validité ce base sur une date fixe
		///ou sur une date de journée </summary>
		[System.Xml.Serialization.XmlAttribute("IsDateFix")]
		public bool IsDateFix
		{
			get{return _IsDateFix;}
			set{_IsDateFix = value;}
		}

		///<summary/> Représente la date de la vente à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("DateFix")]
		public DateTime DateFix
		{
			get{return _DateFix;}
			set{_DateFix = value;}
		}

		///<summary/> Représente le numéro de la ligne exclus </summary>
		[System.Xml.Serialization.XmlAttribute("No_LigExcud")]
		public string No_LigVteExcud
		{
			get{return _No_LigVteExcud;}
			set{_No_LigVteExcud = value;}
		}

		///<summary/> Représente le nombre de jour avant la fin de la validité </summary>
		[System.Xml.Serialization.XmlAttribute("NbJour")]
		public int NBJour
		{
			get{return _NBJour;}
			set{_NBJour = value;}
		}

		///<summary/> Représente le booléen a true s'il y a une modification de la date de validité </summary>
		[System.Xml.Serialization.XmlAttribute("MofifDate")]
		public bool ModifDateValidite
		{
			get{return _ModifDateValidite;}
			set{_ModifDateValidite = value;}
		}

		///<summary/> Représente le montant des cadeaux </summary>
		[System.Xml.Serialization.XmlAttribute("MCadeaux")]
		public decimal MontantCadeaux
		{
			get{return _MontantCadeaux;}
			set{_MontantCadeaux = value;}
		}

		///<summary/> Représente le total des montants à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("TVente")]
		public decimal TotalVente
		{
			get{return _TotalVente;}
			set{_TotalVente = value;}
		}

		///<summary/> Représente le total des articles à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("TArticle")]
		public int TotalArticle
		{
			get{return _TotalArticle;}
			set{_TotalArticle = value;}
		}

		///<summary/> Représente le total des passages à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("TPassage")]
		public int TotalPassage
		{
			get{return _TotalPassage;}
			set{_TotalPassage = value;}
		}

		///<summary/> Représente le montant des ventes à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("Vente")]
		public decimal Vente
		{
			get{return _Vente;}
			set{_Vente = value;}
		}

		///<summary/> Représente le nombre d'articles à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("N_Article")]
		public int N_Article
		{
			get{return _N_Article;}
			set{_N_Article = value;}
		}

		///<summary/> Représente le nombre de point à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("N_Point")]
		public int N_Point
		{
			get{return _N_Point;}
			set{_N_Point = value;}
		}

		///<summary/> Représente le compteur des bonus à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("CptBonus")]
		public int CptBonus
		{
			get{return _CptBonus;}
			set{_CptBonus = value;}
		}

		///<summary/> Représente le mode des bonus à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("ModeBonus")]
		public int ModeBonus
		{
			get{return _ModeBonus;}
			set{_ModeBonus = value;}
		}

		///<summary/> Représente le nombre de passage à mettre à jour </summary>
		[System.Xml.Serialization.XmlAttribute("N_Passage")]
		public int N_Passage
		{
			get{return _N_Passage;}
			set{_N_Passage = value;}
		}
		/// <summary>
		/// Only used when N_Point is negative, to take the consumed points from the card and then
		/// from dated batches.
		/// </summary>
		private bool _PointFlottant;

		///<summary/> Représente si la carte gère les points flottants </summary>
		[System.Xml.Serialization.XmlAttribute("PF")]
		public bool PointFlottant
		{
			get{return _PointFlottant;}
			set{_PointFlottant = value;}
		}
		/// <summary>
		/// Number of months before the sale month from which point batches can still be consumed.
		/// </summary>
		private int _NMoisPointFlottant;

		///<summary/> Représente le mois première passer avant le reset des point flottant</summary>
		[System.Xml.Serialization.XmlAttribute("MoisPF")]
		public int NMoisPointFlottant
		{
			get{return _NMoisPointFlottant;}
			set{_NMoisPointFlottant = value;}
		}




		/// <summary> 
		/// Constructeur d'une instruction de remise à jour des ventes / Montant sur une carte
		/// </summary>
		public InstMajCarte()
		{
			// XmlSerializer needs a public parameterless constructor; the table name is set here
			// because no base constructor sets it.
			this._Table = "carte";
		}

		/// <summary> 
		/// Constructeur d'une instruction de remise à jour des ventes / Montant sur une carte
		/// </summary>
		/// <param name="No_Carte">Numéro de la carte</param>
		public InstMajCarte(string No_Carte) : base("carte", new Field[]{new Field("no_carte",No_Carte)})
		{

		}

		/// <summary>
		/// Ecriture de requête SQL Interne.
		/// </summary>
		/// <param name="Operation">Operation de l'action</param>
		/// <param name="Version">Version en cours</param>
		/// <param name="NoReturns">NoReturns -> System.Collections.ArrayList -> NoReturn</param>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns) 
		{
			string the_sql = string.Empty;
			try
			{
				this._InitEnvironement(Operation);

				NoReturn _NoReturn = new NoReturn(this, this.Table);

				this._ChangeNumeroKey();
				var token = GetContexteMetier(Operation);
				// no_carte must convert to Int64; the value is written directly into the SQL
				// below.
				var cardnumber = Convert.ToInt64(_Fields.ValeurChamp("no_carte"));

                Int64 no_cartechef = cardnumber;
                // Working copies, so the consumption loop can change no_point without altering
                // _N_Point.
                var no_point = _N_Point;
                var _Cptbonus = _CptBonus;
                bool CompteGroupe = false;
                // Column 0 is true when flag bit 1 is clear and a family member is chef; column 1
                // is the lowest card number of the same type in the family.
                token.SQLReader($"SELECT fc.flag & 1 = 0 AND (SELECT bool_or(chef) FROM membre WHERE no_familleclient = fc.no_familleclient), (SELECT min(c1.no_carte) FROM membre LEFT JOIN carte AS c1 USING(no_membre) WHERE no_familleclient = fc.no_familleclient AND c1.no_typecarte = carte.no_typecarte) FROM carte LEFT JOIN membre USING(no_membre) LEFT JOIN familleclient AS fc USING(no_familleclient) WHERE no_carte = {cardnumber}",
                    data =>
                    {
                        CompteGroupe = data.DataReader.GetBoolean(0);
                        // The running counters move to that lowest card only for a group account,
                        // otherwise they stay on this card.
                        if (!data.DataReader.IsDBNull(1) & CompteGroupe)
                            no_cartechef = data.DataReader.GetInt64(1);
                    });
                List<Int64> lstnocarte = new List<Int64>();
                if (CompteGroupe)
                {
                    // For a group, validity updates cover every family card of this card's type;
                    // otherwise only this card.
                    lstnocarte = token.SqlQueryListInt64("SELECT c1.no_carte FROM carte AS c LEFT JOIN carte as c1 USING(no_typecarte) WHERE c1.no_carte IN(SELECT no_carte FROM carte LEFT JOIN membre USING(no_membre) WHERE no_familleclient = (SELECT no_familleclient FROM carte LEFT JOIN membre USING(no_membre) WHERE no_carte = "+$"{cardnumber}) ) AND c.no_carte = {cardnumber}");
                }
                else
                {
                    lstnocarte.Add(cardnumber);
                }

                string strIU = "",strIU2 = "",SqlUp = "";
                // Quotes are doubled because the value is placed inside a quoted SQL literal.
                string ligVteExclue = (_No_LigVteExcud ?? "").Replace("'", "''");
                if (_PointFlottant)
                {

                    List<string> lsql = new List<string>();
                    //On retire les poinits pour avoir le montant du panier
                    if(_N_Point < 0)
                    {
                        // First day of the sale month minus NMoisPointFlottant months; a sale in
                        // month M with 2 gives day 1 of month M-2.
                        DateTime PointFlottantMode = new DateTime(Date_Vte.Year, Date_Vte.Month, 1).AddMonths(-_NMoisPointFlottant);
                        // Consumption works on a positive amount. Example: -50 with 30 on the card
                        // and 40 free in a batch gives -30 on the card and +20 pointconso.
                        no_point = -no_point;
                        token.SQLReader($"SELECT no_carte, n_point FROM carte WHERE no_carte = {no_cartechef}",
                          data =>
                          {
                              // Stops once the whole amount has been covered.
                              if (no_point == 0)
                                  return;
                              var PtPresent = data.DataReader.GetInt32(1);
                              // A zero or negative card balance contributes nothing.
                              if (PtPresent > 0)
                              {
                                  if (PtPresent >= no_point)
                                  {
                                      lsql.Add($"UPDATE carte SET n_point = n_point - {no_point} WHERE no_carte = {data.DataReader.GetInt64(0)}");
                                      no_point = 0;
                                  }
                                  else
                                  {
                                      lsql.Add($"UPDATE carte SET n_point = n_point - {PtPresent} WHERE no_carte = {data.DataReader.GetInt64(0)}");
                                      no_point -= PtPresent;
                                  }
                              }

                          });

                        // Batches are consumed oldest first, skipping quarantined and fully
                        // consumed ones.
                        token.SQLReader($"SELECT no_cartepointflottant, point, pointconso FROM cartepointflottant WHERE quarantaine = 0 AND no_carte = {no_cartechef} AND datecreation >= '{StringSQL.FormatSQLDate(PointFlottantMode)}' AND (point - pointconso) > 0 ORDER BY datecreation",
                                data =>
                                {
                                    if (no_point == 0)
                                        return;
                                    var PointFlottant = data.DataReader.GetInt32(1);
                                    var PointConso = data.DataReader.GetInt32(2);
                                    var PtLibre = PointFlottant - PointConso;
                                    if (PtLibre >= no_point)
                                    {
                                        lsql.Add($"UPDATE cartepointflottant SET pointconso = pointconso + {no_point} WHERE no_cartepointflottant = {data.DataReader.GetInt64(0)}");
                                        no_point = 0;
                                    }
                                    else
                                    {
                                        lsql.Add($"UPDATE cartepointflottant SET pointconso = pointconso + {PtLibre} WHERE no_cartepointflottant = {data.DataReader.GetInt64(0)}");
                                        no_point -= PtLibre;
                                    }
                                });
                        // Any amount no source could cover goes back to negative and is still
                        // subtracted from n_point below.
                        no_point = -no_point;
                    }

                    // The updates are collected while reading and run only afterwards, in the
                    // order they were built.
                    foreach (string sql in lsql)
                    {
                        the_sql = sql;
                        token.SQLExecute(the_sql);
                    }
                }
                strIU = "";
                // cptbonus wraps modulo ModeBonus into 0..ModeBonus-1: 2 plus -5 with mode 4 gives
                // -3, then -3 + 4 = 1. Mode 0 gives 0 and avoids a division by zero.
                strIU2 = $"n_article = n_article + {_N_Article}, n_passage = n_passage + {_N_Passage}, vente = vente + '{StringSQL.FormatSQLDecimal(_Vente)}', montant_cadeaux = montant_cadeaux + '{StringSQL.FormatSQLDecimal(_MontantCadeaux)}',n_point = n_point + {no_point}, cptbonus = {(_ModeBonus == 0 ? "0" : $"(CASE WHEN (COALESCE(cptbonus, 0) + {_Cptbonus}) % {_ModeBonus} >= 0 THEN  (COALESCE(cptbonus, 0) + {_Cptbonus}) % {_ModeBonus} ELSE (COALESCE(cptbonus, 0) + {_Cptbonus}) % {_ModeBonus} +  {_ModeBonus} END)")}";
                if (_ModifDateValidite)
                {
                    if(IsDateFix)
                        strIU = $"UPDATE carte SET date_validite = '{StringSQL.FormatSQLDate(_DateFix)}' WHERE no_carte IN({StringSQL.GenerationIN(lstnocarte)})";
                    else
                       strIU = $"UPDATE carte SET date_validite = COALESCE((SELECT MAX(e.date_vte) FROM entvte AS e LEFT JOIN ligvte AS l USING(no_entvte) WHERE l.no_carte IN({StringSQL.GenerationIN(lstnocarte)}) AND l.no_ligvte <> '{ligVteExclue}'), date_emit) + {NBJour}  WHERE no_carte IN({StringSQL.GenerationIN(lstnocarte)})";

                    if (_Reset)
                    {
                        // A null validity counts as still valid, so no reset happens; a reset
                        // applies only when validity is before the sale date.
                        the_sql = $"SELECT COALESCE(date_validite >= '{StringSQL.FormatSQLDate(_Date_Vte)}', true) FROM carte WHERE no_carte IN({StringSQL.GenerationIN(lstnocarte)})";
                        _Reset = !Convert.ToBoolean(token.SQLReader(the_sql));
                    }
                    // A reset is only evaluated when the validity date is being modified.
                    if(_Reset)
                        strIU2 = $"n_article = {_N_Article}, n_passage = {_N_Passage}, vente = '{StringSQL.FormatSQLDecimal(_Vente)}', montant_cadeaux = '{StringSQL.FormatSQLDecimal(_MontantCadeaux)}',n_point = {_N_Point}, cptbonus = 0";
                }
                // Totals and date_passage always go to this card, even inside a group.
                the_sql = $"UPDATE carte SET total_vente = total_vente + '{StringSQL.FormatSQLDecimal(_TotalVente)}', total_article = total_article + {_TotalArticle}, total_passage = total_passage + {_TotalPassage}, date_passage = (SELECT MAX(e.date_vte) FROM entvte AS e LEFT JOIN ligvte AS l USING(no_entvte) WHERE l.no_carte = {cardnumber} {SqlUp} AND l.no_ligvte <> '{ligVteExclue}') WHERE no_carte = {cardnumber}";
                token.SQLExecute(the_sql);
                // Running counters go to the chef card picked above.
                the_sql = $"UPDATE carte SET {strIU2} WHERE no_carte = {no_cartechef}";
                token.SQLExecute(the_sql);

                // The validity update runs last; the reset test above has already read the
                // previous validity.
                if (strIU != "")
                {
                    the_sql = strIU;
                    token.SQLExecute(the_sql);
                }

                this.TypeInstruction = TypeInstruction.UPDATEINSERT;

                NoReturns.Add(_NoReturn);

			}
			catch (Exception ex)
			{
				// the_sql holds the last statement assigned; a failure in the first reads leaves
				// it empty.
				throw new UEG_Exception(ex, 0x01000048,new string[]{the_sql});
			}
		}

		protected internal override string _SqlQuery()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
	#endregion
}
