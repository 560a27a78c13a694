/*
 * Handles the client side and the line creation of a sale ticket held in _LigVte. Loading a card
 * first clears the current client, then looks it up by a single key, and for a member reads their
 * vouchers, advances, recent tickets and prepaid cards into fields under a lock. The point and
 * gift helpers read the detail lines through GetDetVtes and the gift-voucher payment found by
 * RechercherReg. The AddDetail overloads resolve a code or article to a model and size and then
 * build the detvte row. That row gets taxes, a price and a sale or promo status chosen from the
 * action flags, and every line total is then recomputed by ValidePromo. The price helpers call
 * database functions at the ticket's sale date.
 */
using RepMetier;
using RepCommon;
using logger;
using RenviNex;
using System.Collections.Generic;
using System;
using ralrifen_Clients;
#region //// Namespace - Using - Version ////////////////////////////////////////
using ralrifen_GestionStock;
using ralrifen_GestionStock.Metier.Stock;
using ralrifen_GestionStock.Metier.Vente;
using ralrifen_GestionStock.QueVeuxTu;
using norroZo.plugin;
using norroZo;
using RepGestionSQL;
#endregion
namespace evroBex
{
	public partial class MetierDebit : CMetier
		{
		#region //// Methodes - Function - Public //////////////////////////////
		/// <summary>
		/// Walks every payment, zero amounts included, and removes the ones tied to a client that
		/// no longer matches the ticket's card. With Force set, it removes every voucher-return
		/// payment and every prepaid-card payment.
		/// </summary>
		internal void SuppressionRegClient(bool Force = false)
		{
			foreach (var mr in GetModRegs(false))
			{
				// Supression des règlements avoirs retours en bons
				var rb = mr.GetMetierRetourBon();
				// Test si la carte et le membre sont différent du support(bon) du règlement 'retour en bon'.
				if (rb != null && (rb.GetBonNoMembre() != null || Force) && (Force || (IsMembre() && MetierCarteClient.GetCarteClientNoMembre() != rb.GetBonNoMembre()) || !IsMembre()))
				{
					// ligne SUPPRIMMER en cas de modification
					mr.Remove();
					// A removed payment skips the remaining checks.
					continue;
				}

				// Test si carte est différent du support(bon) du règlement 'retour en avoir sur la carte client'.
				if (mr.MetierCPCarte != null && (Force || (IsMembre() && mr.MetierCPCarte.GetCPCarteNoMembre() != MetierCarteClient.GetCarteClientNoMembre()) || !IsMembre()))
				{
					mr.Remove();
					continue;
				}

				// Payments of this type are kept, but their gift info, amount and validation tag
				// are reset. They are changed under a lock on the payment itself.
				if ((int)mr.TypeReglement == (int)ComportementReglement.cReftourAvoirSurNouvelArticle)
					lock (mr)
					{
						mr.InfoCadeaux = null;
						mr.Rg = 0;
						mr.TagValide = false;
					}
			}
		}
		/// <summary>
		/// Only the first non-null key is used, in this order: member, family, card code, mail,
		/// card number. With no key, the method returns null and the client stays cleared.
		/// </summary>
		public List<MetierCarteClient> LoadFromCarteClient(ContexteMetier ContexteMetier, long? No_FamilleClient = null, long? No_Membre = null, long? No_Carte = null, string CodeCarte = null, string Mail = null)
		{
			// Ligne a ne surtout pas changer
			ClearClient();

			// Stays null when no key was given, so callers must handle a null list.
			List<MetierCarteClient> listCarte = null;
			if (No_Membre != null)
			{
				listCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, No_Membre);
			}
			else if (No_FamilleClient != null)
			{
				listCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, No_FamilleClient);
			}
			else if (CodeCarte != null)
			{

				listCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, null, null, CodeCarte);
			}
			else if (Mail != null)
			{
				listCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, null, null, null, Mail);
			}
			else if (No_Carte != null)
			{
				listCarte = new List<MetierCarteClient>();
				// A lookup by card number returns one card, so it is wrapped in a list to match
				// the other branches.
				listCarte.Add(MetierCarteClient.LoadFromCarteClient(ContexteMetier, (long)No_Carte));
			}

			if (listCarte != null && listCarte.Count > 0)
			{
				// Member data (vouchers, advances, recent tickets, prepaid cards) are read only
				// for the first card of the list.
				_LectureBonEtCarteCP(ContexteMetier, listCarte[0], _MetierJourneeVente.GetEntVteDateVte());
			}
			return listCarte;
		}
		/// <summary>
		/// Does nothing during import or for a card that is not a member's. In those cases the four
		/// lists keep whatever ClearClient left in them.
		/// </summary>
		void _LectureBonEtCarteCP(ContexteMetier ContexteMetier, MetierCarteClient MetierCarteClient, DateTime? date_vte)
		{
			// Importation
			if (MetierJourneeVente.Importation)
				return;

			// The member's meta-card is loaded first because the four loads below take their
			// member numbers from it.
			if (MetierCarteClient.IsMembre())
			{
				// Calcul suivant jour anniversaire
				if (date_vte != null)
					MetierCarteClient.LoadMetaCarte(ContexteMetier, (DateTime)date_vte);

				ListeBons pListeBons = LoadListeBons(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());
				EnComptes pEnComptes = LoadEnComptes(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());
				List<Recent> pRecents = LoadTicketRecent(ContexteMetier, date_vte, MetierCarteClient.GetMetaCartNoMembres());
				List<MetierCPCarte> pCP = LoadListCPCarte(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());
				// The slow reads run outside the lock. Only the assignment is locked, so a reader
				// sees all four lists from the same load.
				lock (this)
				{
					_ListeBons = pListeBons;
					_EnComptes = pEnComptes;
					_ListeCPCarte = pCP;
					_ListRecent = pRecents;
				}
			}
		}
		/// <summary>
		/// A point card returns the points stored by AddCarte. A daily-point card adds the floating
		/// points still left at the sale date. Any other card type, or no card, gives 0.
		/// </summary>
		public int GetTotalPoint()
		{
			int TotalPoint = 0;
			if (IsCarte())
			{
				switch (MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte)
				{
					case TypeCarte.cCarteAPoint:
						return _Totalpoint;
					case TypeCarte.cCarteAPointParJour:
						return _Totalpoint + MetierCarteClient.GetMetaCartePointFlottantRestant(_MetierJourneeVente.GetEntVteDateVte());
				}
			}
			return TotalPoint;
		}
		/// <summary>
		/// Adds quantity × points for each gift line, plus the voucher's points when it is a cheque
		/// or is active and validated. For example, 2 units of a 50-point gift plus a 100-point
		/// voucher give 200.
		/// </summary>
		public int GetTotalPointUse()
		{
			int TotalPoint = 0;
			if (IsCarte())
			{
				foreach (DetVte Ligne in GetDetVtes())
				{
					if (Ligne.InfoCadeaux != null)
						TotalPoint += Ligne.QT_Vte * Ligne.InfoCadeaux.Point;
				}
				ModReg ModR = RechercherReg(ComportementReglement.cRetourBonCadeaux);
				if (ModR != null)
				{
					if (ModR.InfoCadeaux != null)
					{
						if ((ModR.InfoCadeaux.cheque || (!ModR.Desactivation && ModR.TagValide)))
							TotalPoint += ModR.InfoCadeaux.Point;
					}
				}
			}
			return TotalPoint;
		}
		/// <summary>
		/// Counts the units on gift lines, with no card check. For example, two gift lines of
		/// quantity 1 and 3 give 4.
		/// </summary>
		public int GetTotalArticleCadeaux()
		{
			int val = 0;
			foreach (DetVte Ligne in GetDetVtes())
			{
				if (Ligne.InfoCadeaux != null)
					val += Ligne.QT_Vte;
			}
			return val;
		}
		/// <summary>
		/// Returns the gift-voucher amount only when the voucher payment is validated and has an
		/// amount; otherwise 0.
		/// </summary>
		public decimal GetTotalMontanBonCadeaux()
		{
			decimal Somme = 0;
			ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
			if (valReglt != null && valReglt.InfoCadeaux != null && valReglt.TagValide && valReglt.InfoCadeaux.Montant != null)
				Somme += (decimal)valReglt.InfoCadeaux.Montant;
			return Somme;
		}
		/// <summary>
		/// Same rule as the amount, but for the percentage. A voucher can hold one or the other, as
		/// AddCadeauBonEnFin sets them.
		/// </summary>
		public decimal GetTotalP100BonCadeaux()
		{
			decimal Somme = 0;
			ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
			if (valReglt != null && valReglt.InfoCadeaux != null && valReglt.InfoCadeaux.Pourcentage != null && valReglt.TagValide)
				Somme = (decimal)valReglt.InfoCadeaux.Pourcentage;
			return Somme;
		}
		public void RemoveCadeauBon()
		{
			ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
			if (valReglt != null && valReglt.InfoCadeaux != null)
				valReglt.InfoCadeaux = null;
		}
		/// <summary>
		/// An amount takes precedence over a percentage. Passing neither clears the gift. Nothing
		/// happens when the ticket has no gift-voucher payment.
		/// </summary>
		public void AddCadeauBonEnFin(decimal? montant = null, decimal? P100 = null)
		{
			MetierCarteClient.InfoCadeaux cad = new MetierCarteClient.InfoCadeaux();

			ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
			if (valReglt == null)
				return;

			if (montant != null)
			{
				cad.Montant = montant;
				cad.cheque = true;
				valReglt.InfoCadeaux = cad;
			}
			else if (P100 != null)
			{
				cad.Pourcentage = P100;
				cad.cheque = true;
				valReglt.InfoCadeaux = cad;
			}
			else
				valReglt.InfoCadeaux = null;
		}
		/// <summary>
		/// True when a card is set and either a detail line carries a gift or the gift voucher has
		/// an amount or a percentage.
		/// </summary>
		public bool IsCadeauxEnCours()
		{
			if (IsCarte())
			{
				foreach (DetVte Ligne in GetDetVtes())
					if (Ligne.InfoCadeaux != null)
						return true;

				ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
				if (valReglt != null)
				{
					if (valReglt.InfoCadeaux != null)
						if (valReglt.InfoCadeaux.Montant != null || valReglt.InfoCadeaux.Pourcentage != null)
							return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Looks only at the cheque flag, with no card check.
		/// </summary>
		public bool IsBonCadeaux()
		{
			// en cheque
			ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
			if (valReglt != null && valReglt.InfoCadeaux != null && valReglt.InfoCadeaux.cheque == true)
				return true;

			return false;
		}
		/// <summary>
		/// Returns a copy of the card's gifts. For a point card whose gift voucher is a cheque, the
		/// voucher's amount and percentage are appended as an extra entry with Point set to -1.
		/// </summary>
		public List<MetierCarteClient.InfoCadeaux> GetCadeaux()
		{

			List<MetierCarteClient.InfoCadeaux> ListeCadeaux = new List<MetierCarteClient.InfoCadeaux>();

			if (IsCarte())
			{
				ListeCadeaux.AddRange(MetierCarteClient.Cadeaux);
				if (MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.cCarteAPoint)
				{
					ModReg valReglt = RechercherReg(ComportementReglement.cRetourBonCadeaux);
					if (valReglt != null && valReglt.InfoCadeaux != null && valReglt.InfoCadeaux.cheque == true)
					{

						var cadeau = new MetierCarteClient.InfoCadeaux();
						cadeau.Pourcentage = valReglt.InfoCadeaux.Pourcentage;
						cadeau.Montant = valReglt.InfoCadeaux.Montant;
						cadeau.Point = -1;
						cadeau.cheque = true;
						ListeCadeaux.Add(cadeau);
					}
				}
			}
			return ListeCadeaux;
		}
		public void TriDesCarte(ContexteMetier Contexte, List<MetierCarteClient> Cartes, out List<MetierCarteClient> CarteValide, out List<MetierCarteClient> CarteMagasin, out List<MetierCarteClient> AutreCarte)
		{
			// Passes the ticket's store and sale date so the sorting matches the rules
			// IsCarteValide uses.
			MetierCarteClient.TriDesCartes(Contexte, Cartes, out CarteValide, out CarteMagasin, out AutreCarte, _MetierJourneeVente.GetEntVteNoMagasin(), _MetierJourneeVente.GetEntVteDateVte());
		}
		public bool IsCarteValide()
		{
			return (IsCarte() && MetierCarteClient.IsCarteValide(MetierJourneeVente.GetEntVteNoMagasin(), MetierJourneeVente.GetEntVteDateVte()));
		}

		#region -------- Ligne --- Vente --- AJOUT --- DETAIL

		/// <summary>
		/// Rebuilds _DicVte on each call, as quantity per article over visible lines that are not
		/// quarantined and not marked for deletion. For example, two lines of article 12 with
		/// quantities 1 and 2 give _DicVte[12] = 3. A line in quarantine is deleted here, so every
		/// caller of this method also purges such rows.
		/// </summary>
		public List<DetVte> GetDetVtes()
		{
			var ret = new List<DetVte>();

			_DicVte.Clear();
			foreach (TClassTable DetVte in _LigVte.GetTables("detvte").A_Afficher)
			{
				var Tdv = DetVte as TClassTable;

				if ((TypeQuarantaine)DetVte["quarantaine"] == TypeQuarantaine.cRienDAttribut)
				{
					var Ligne = new DetVte(this, DetVte);
					ret.Add(Ligne);

					var Article = Tdv.GetTable("article");
					if (Article.IsPrimaryKey && (OpMaj)Tdv["maj"]!= OpMaj.Supprimer)
					{
						long No_Article = (long)Article["no_article"];
						if (_DicVte.ContainsKey(No_Article))
							_DicVte[No_Article] += Ligne.QT_Vte;
						else
							_DicVte.Add(No_Article, Ligne.QT_Vte);
					}
				}
				else
					DetVte.Delete();
			}
			return ret;
		}

        /// <summary>
        /// Resolves the article to its model, size and type 0 code. If the query finds no row, the
        /// model and size stay 0 and the code stays null before the call below.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long No_Article, TAction Action, int Qte = 1, decimal? Pv = null)
        {
            long No_Critmod = 0;
            long No_LibTaille = 0;
            string Code = null;
            ContexteMetier.SQLReader($@"SELECT a.no_critmod, a.no_libtaille, c.code 
                        FROM article as a LEFT JOIN critcode AS cc ON(a.no_critmod = cc.no_critmod and a.no_libtaille = cc.no_libtaille) LEFT JOIN code AS c USING(no_code) WHERE c.type = 0 and a.no_article = {No_Article} LIMIT 1", data =>
            {
                No_Critmod = data.DataReader.GetInt64(0);
                No_LibTaille = data.DataReader.GetInt64(1);
                Code = data.DataReader.GetString(2);

            });
            return AddDetail(ContexteMetier, No_Critmod, No_LibTaille, Code, Action, Qte, Pv);
        }
        /// <summary>
        /// The code loses surrounding spaces and leading zeros, so " 00123 " becomes "123". An
        /// empty result raises an error.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, string Code, TAction Action, int Qte = 1, decimal? Pv = null)
		{
			// Trim code 
			Code = Code.Trim().TrimStart(new char[] { '0' });
			if (Code == "")
				throw new UEG_Exception(16777397);

			// Stays null when no code of type 0, 1 or 2 matches. The line is then built without an
			// article and uses the default tax group.
			long? No_Critmod = null;
			long? No_LibTaille = null;
			ContexteMetier.SQLReader($@"SELECT a.no_critmod, a.no_libtaille, c.code 
                        FROM article as a LEFT JOIN critcode AS cc ON(a.no_critmod = cc.no_critmod and a.no_libtaille = cc.no_libtaille) LEFT JOIN code AS c USING(no_code) WHERE (c.type = 0 or c.type = 1 or c.type = 2) and c.code = '{Code.Replace("'", "''")}' LIMIT 1", data =>
			{
				No_Critmod = data.DataReader.GetInt64(0);
				No_LibTaille = data.DataReader.GetInt64(1);
			});
			return AddDetail(ContexteMetier, No_Critmod, No_LibTaille, Code, Action, Qte, Pv);
        }

		public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Critmod, long? No_LibTaille, string Code = null, TAction Action = TAction.cProduitsReference, int Qte = 1, decimal? Pv = null)
		{ 
			// Public entry without an article number; the core overload then looks the article up
			// in the ticket's store.
			return AddDetail(ContexteMetier, No_Critmod, No_LibTaille, null, Code, Action, Qte, Pv);
		}

        /// <summary>
        /// Core builder: adds the detvte row, loads article, model and sub-family data, sets tax,
        /// price and status from Action, then recomputes every line total.
        /// </summary>
        DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Critmod, long? No_LibTaille, long? no_article, string Code = null, TAction Action = TAction.cProduitsReference, int Qte = 1, decimal? Pv = null)
        {
			// Calcul suivant clsanx criter/libtaille un article de libelle no_gestock
			var DetVte = _LigVte.GetTables("detvte").AddNewClassTable();

			// Tax group of the line, taken from the model when one is known, otherwise from the
			// defaults below.
			long pGrptaxe_Id = 0;
			if (No_Critmod != null)
			{
				// Recuperation clef no_article
				if (No_LibTaille != null && no_article == null)
				{
					// Looks for the article of this model and size in the ticket's store, using a
					// code of type 0 or 1. The smallest code, lowercased, becomes the line code
					// when the caller gave none.
					ContexteMetier.SQLReader($@"SELECT a.no_article, min(co.code) FROM article as a LEFT JOIN critcode AS c ON(a.no_critmod = c.no_critmod and a.no_libtaille = c.no_libtaille) LEFT JOIN code as co USING(no_code) WHERE a.no_magasin = {_MetierJourneeVente.GetEntVteNoMagasin()} AND a.no_critmod = {No_Critmod} AND a.no_libtaille = {No_LibTaille} and co.type <= 1 GROUP BY a.no_article", data =>
					{
						no_article = data.DataReader.GetInt64(0);
						if (Code == null)
							Code = data.DataReader.GetString(1).ToLower();
					});
                }
				// Without an article number, only the size is read so the line can still show it.
				if (no_article != null)
					DetVte.GetTable("article").Read(ContexteMetier, new ChampWhere[] { new ChampWhere("article", $"article.no_article = {no_article}") });
				else if (No_LibTaille != null)
					DetVte.GetTable("article").GetTable("libtaille").Read(ContexteMetier, new ChampWhere[] { new ChampWhere("libtaille", $"libtaille.no_libtaille = {No_LibTaille}") });

				var Critmod = DetVte.GetTable("critmod");
				Critmod.Read(ContexteMetier, new ChampWhere[] { new ChampWhere("critmod", $"critmod.no_critmod = {No_Critmod}") });

				var Modele = Critmod.GetTable("modele");
				// The sub-family row comes from the model. The tax group and collection are copied
				// from the model and its criteria.
				DetVte.GetTable("vterfs").Read(ContexteMetier, new ChampWhere[] { new ChampWhere("vterfs", $"vterfs.no_sous_famille = {(long)Modele["no_sous_famille"]}") });
				pGrptaxe_Id = (long)Modele["no_groupe_taxe"];
				DetVte["no_collection"] =(long)Critmod["no_collection"];
				if ((decimal?)Modele["ecotaxeht"] != null)
				{
					var Valo = (decimal)Modele["ecotaxeht"];
				}
			}
			else
			{
				// With no model, the tax group comes from the user parameters. Any conversion
				// error falls back to the fixed group.
				try
				{
					pGrptaxe_Id = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault);
				}
				catch
				{
					pGrptaxe_Id = 16384; // TVA 20% tout dépend du plans comptable
				}
			}
			decimal PvT = 0;
			decimal PvC = 0;
			// Every new line starts as quantity Qte, status none, not defective and with no
			// automatic markdown. The switch below may override these.
			var Ligne = new DetVte(this, DetVte);
			Ligne.SetVendeur(GetVendeur());
			DetVte["taxe1"] = _MetierJourneeVente.GetTaxe(pGrptaxe_Id);
			DetVte["taxe1_1"] = _MetierJourneeVente.GetTaxe1(pGrptaxe_Id);
			DetVte["taxe1_2"] = _MetierJourneeVente.GetTaxe1_2(pGrptaxe_Id);
			DetVte["taxe2"] = _MetierJourneeVente.GetTaxe2(pGrptaxe_Id);
			DetVte["code_tva"] = _MetierJourneeVente.GetCodeTva(pGrptaxe_Id);
			Ligne.QT_Vte = Qte;
			Ligne.Statut = StatutVte.cRIEN;
			Ligne.Defectueux = false;
			DetVte["issoldeauto"] = false;
			DetVte["pvsauto"] = 0m;

			// Throws if the line's model is withdrawn from sale. The detvte row has already been
			// added to the table at this point.
			Filtrage(ContexteMetier, Ligne);

			// The article price is stored excluding or including tax, depending on the store
			// setting.
			if (no_article != null)
			{
				DetVte.GetTable("article").Read(ContexteMetier, new ChampWhere[] { new ChampWhere("article", $"article.no_article = {no_article}") });
				// Recurpértation upa ou pvt
				if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
				{
					if(DetVte.GetTable("article")["pvaht"] != null)
						Ligne.PvUHT = (decimal)DetVte.GetTable("article")["pvaht"];
					else
						Ligne.PvUHT = 0;
				}
				else
					Ligne.PV = (decimal)DetVte.GetTable("article")["pva"];
				
				// test promo
				if ((Action & TAction.cProduitsMarque) == TAction.cProduitsMarque)
				{
					PvT = PVS_P(ContexteMetier, (long)no_article, false);
					PvC = PVS_A(ContexteMetier, (long)no_article, false);
				}
				else if((Action & TAction.cProduitsMarqueEnSolder) == TAction.cProduitsMarqueEnSolder)
				{
					PvT = PVS_P(ContexteMetier, (long)no_article, true);
					PvC = PVS_A(ContexteMetier, (long)no_article, true);
				}
				else if ((Action & TAction.cProduitsEnRetour) == TAction.cProduitsEnRetour)
				{
					Ligne.Statut = StatutVte.cIndefini;
					Ligne.PVS = 0;
				}
				else
				{
					// With neither marking nor return, the automatic markdown and promotion are
					// both read. When both are nonzero, the lower one wins: markdown 30 against
					// promo 25 keeps the promo at 25, while markdown 20 against promo 25 keeps the
					// markdown at 20.
					decimal Sold = P_PVS(ContexteMetier, (long)no_article);
					decimal Promo = P_PVP(ContexteMetier, (long)no_article);
					if (Sold != 0 && Promo != 0)
					{
						if (Sold <= Promo)
							Promo = 0;
						else
							Sold = 0;
					}

					if (Sold != 0)
					{
						Ligne.Statut = StatutVte.cSolde;
						Ligne.PVS = Sold;
						// issoldeauto and pvsauto record that the price came from an automatic
						// markdown or promotion.
						DetVte["issoldeauto"] = true;
						DetVte["pvsauto"] = Sold;
					}
					else if (Promo != 0)
					{
						Ligne.Statut = StatutVte.cPromo;
						Ligne.PVS = Promo;
						DetVte["issoldeauto"] = true;
						DetVte["pvsauto"] =	Promo;
					}
				}
			}
			else if ((Action & TAction.cProduitsEnRetour) == TAction.cProduitsEnRetour)
			{
				// retour produits
				Ligne.Statut = StatutVte.cIndefini;
				Ligne.PVS = 0;
			}

			// pvs_p and pvs_a keep the marked prices, which are 0 unless a marked action was used.
			DetVte["code"] = Code?.Trim();
			DetVte["pvs_p"] = PvT;
			DetVte["pvs_a"] = PvC;
			// An explicit Pv overrides the article price, stored excluding or including tax by the
			// same store setting.
			if (Pv != null)
			{
				if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
					Ligne.PvUHT = (decimal)Pv;
				else
					Ligne.PV = (decimal)Pv;
			}
			DetVte["heure"] = DateTime.UtcNow;
			Ligne.GroupeEdit = _GroupeEdit;
			// The switch matches the exact Action value, so any combination not listed falls to
			// default. Inventory and defective-stock actions turn the quantity to -1. Marked
			// actions keep an existing markdown or promo and otherwise take the first nonzero of
			// PvT and PvC; combined actions try PvC first.
			switch (Action)
			{
				case TAction.cInventaire:
					{
						Ligne.QT_Vte = -1;
						break;
					}
				case TAction.cProduitsMarque:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvT != 0)
								Ligne.PVS = PvT;
							else if (PvC != 0)
								Ligne.PVS = PvC;
						}
						Ligne.Statut = StatutVte.cSolde;
						break;
					}
				case TAction.cInventaire | TAction.cProduitsMarque:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvC != 0)
								Ligne.PVS = PvC;
							else if (PvT != 0)
								Ligne.PVS = PvT;
						}
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cSolde;
						break;
					}
				case TAction.cProduitsMarqueEnSolder:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvT != 0)
								Ligne.PVS = PvT;
							else if (PvC != 0)
								Ligne.PVS = PvC;
						}
						Ligne.Statut = StatutVte.cPromo;
						break;
					}
				case TAction.cInventaire | TAction.cProduitsMarqueEnSolder:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvC != 0)
								Ligne.PVS = PvC;
							else if (PvT != 0)
								Ligne.PVS = PvT;
						}
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cPromo;
						break;
					}
				case TAction.cProduitsFinTp:
					{
						Ligne.QT_Vte = -1;
						Ligne.Defectueux = true;
						break;
					}
				case TAction.cProduitsFinTp | TAction.cProduitsMarque:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvC != 0)
								Ligne.PVS = PvC;
							else if (PvT != 0)
								Ligne.PVS = PvT;
						}
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cSolde;
						Ligne.Defectueux = true;
						break;
					}
				case TAction.cProduitsFinTp | TAction.cProduitsMarqueEnSolder:
					{
						if (!Ligne.IsSoldeOrPromo)
						{
							if (PvC != 0)
								Ligne.PVS = PvC;
							else if (PvT != 0)
								Ligne.PVS = PvT;
						}
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cPromo;
						Ligne.Defectueux = true;
						break;
					}
				case TAction.cTicketsAPourcentage:
					{
						Ligne.Statut = StatutVte.cIndefini;
						break;
					}
				case TAction.cTicketsAPourcentage | TAction.cInventaire:
					{
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cIndefini;
						break;
					}
				case TAction.cTicketsAPourcentage | TAction.cProduitsFinTp:
					{
						Ligne.QT_Vte = -1;
						Ligne.Statut = StatutVte.cIndefini;
						Ligne.Defectueux = true;
						break;
					}
				case TAction.cProduitsAPointFidelite:
					{
						Ligne.VenteEnPoint = true;
						break;
					}
				case (TAction.cInventaire | TAction.cProduitsAPointFidelite):
					{
						Ligne.QT_Vte = -1;
						Ligne.VenteEnPoint = true;
						break;
					}
				default:
					break;
			}
            // Recalcul soldePromo.
            Ligne._AffecteLibelleProduit(ContexteMetier);
            // The product label is set first, then every line total on the ticket is recomputed,
            // not only this one.
            ValidePromo();
            return Ligne;
        }
		public DetVte AddDetail(ContexteMetier ContexteMetier, RetourFreepry rf)
		{
			// The code is trimmed, lowercased and stripped of leading zeros. If a line with that
			// code already exists, it is returned, so the same return is not added twice.
			rf.Code = rf.Code.Trim().ToLower().TrimStart(new char[] { '0' });
			foreach (var Detvte in GetDetVtes())
				if (Detvte.Code == rf.Code )
					return Detvte;

			// The line is built from the return's sub-family with quantity 1 and the return price
			// as the entered price. pamp then takes the return's amount.
			var dv = AddDetail(ContexteMetier, rf.No_Classification, 1, rf.PvTTC, rf.Code, rf.Libelle);
			dv._DetVte["pamp"] = rf.MontantCh;
			dv.RetourFreepry = rf;
			dv.VenteFreepry = true;

			return dv;
		}

		/// <summary>
		/// Builds a line from a sub-family only, without an article or model. The tax group comes
		/// from vterfs, falling back to the defaults.
		/// </summary>
		public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Sous_Famille, int Qte = 1, decimal? Pv = null, string code = null, string libelle =  null, decimal? pa = null)
		{
			var DetVte = _LigVte.GetTables("detvte").AddNewClassTable();
			long? Grp_Taxe_Id = null;
			if (No_Sous_Famille != null)
			{
				DetVte.GetTable("vterfs").Read(ContexteMetier, new ChampWhere[] { new ChampWhere("vterfs", $"vterfs.no_sous_famille = {No_Sous_Famille}") });
				Grp_Taxe_Id = (long?)DetVte.GetTable("vterfs")["no_groupe_taxe"];
			}

			// Si pas trouvé! ??? Dans la base HQ tout les sous famille doivent etre !!!
			if (Grp_Taxe_Id == null)
			{
				try
				{
					Grp_Taxe_Id = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault);
				}
				catch
				{
					Grp_Taxe_Id = 16384; // TVA 20% tout dépend du plans comptable
				}
			}
			var Ligne = new DetVte(this, DetVte);
			Ligne.SetVendeur(GetVendeur());
			DetVte["taxe1"] = _MetierJourneeVente.GetTaxe((long)Grp_Taxe_Id);
			DetVte["taxe1_1"] = _MetierJourneeVente.GetTaxe1((long)Grp_Taxe_Id);
			DetVte["taxe1_2"] = _MetierJourneeVente.GetTaxe1_2((long)Grp_Taxe_Id);
			DetVte["taxe2"] = _MetierJourneeVente.GetTaxe2((long)Grp_Taxe_Id);
			DetVte["code_tva"] = _MetierJourneeVente.GetCodeTva((long)Grp_Taxe_Id);
			Ligne.QT_Vte = Qte;
			if (Pv != null)
				Ligne.PVUSaisie= (decimal)Pv;
			Ligne.Statut = StatutVte.cRIEN;
			Ligne.Defectueux = false;
			DetVte["issoldeauto"] = false;
			DetVte["pvsauto"] = 0m;
			// An empty code is stored as null, and pvs_p and pvs_a stay null here instead of 0.
			if (code == "")
				code = null;
			DetVte["code"] = code;
			DetVte["pvs_p"] = null;
			DetVte["pvs_a"] = null;
			if (pa != null)
				DetVte["pa"] = pa;

			Ligne.GroupeEdit = _GroupeEdit;
			Ligne._AffecteLibelleProduit(ContexteMetier, libelle);

		
			// Totals are recomputed before Filtrage, the reverse of the order in the core
			// overload.
			ValidePromo();
			Filtrage(ContexteMetier, Ligne);
			return Ligne;
		}

		#endregion

		#region ------- Infos Promo -------

        /// <summary>
        /// Next markdown price of the article at the sale date, read from returnprochainsolde; 0
        /// when no row comes back. Promo and its negation are passed as the two flags.
        /// </summary>
        decimal PVS_P(ContexteMetier ContexteMetier, long no_article, bool Promo, bool ReadFull = false)
        {
           
            decimal pvs = 0;
			
			String sql = $@"SELECT returnprochainsolde({no_article}, '{RepCommon.StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, {!Promo}, {Promo}, {ReadFull}, true)";
            ContexteMetier.SQLReader(sql, data =>
            {
                pvs = data.DataReader.GetDecimal(0);

            });
            return pvs;
        }

        /// <summary>
        /// Former markdown price from returnanciensolde, with the same flags and the same 0
        /// default.
        /// </summary>
        decimal PVS_A(ContexteMetier ContexteMetier, long no_article, bool Promo, bool ReadFull = false)
        {
         
            decimal pvs = 0;
			String sql = $@"SELECT returnanciensolde({no_article}, '{RepCommon.StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, {!Promo}, {Promo}, {ReadFull}, true)";
            ContexteMetier.SQLReader(sql, data =>
            {
                pvs = data.DataReader.GetDecimal(0);

            });
            return pvs;
        }

        /// <summary>
        /// Automatic markdown price from returnsolde with flags true and false. P_PVP calls the
        /// same function with false and true for the promotion.
        /// </summary>
        decimal P_PVS(ContexteMetier ContexteMetier, long no_article, bool ReadFull = false)
        {
			
			decimal pvs = 0;
			string sql = $"SELECT returnsolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, true, false, {ReadFull}, true, '')";
			ContexteMetier.SQLReader(sql, data =>
            {
                pvs = data.DataReader.GetDecimal(0);

            });

            return pvs;
        }
        #endregion
        #endregion
    }
}
