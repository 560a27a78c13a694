/*
 * Imports outside sales into the debit business layer by two routes. Ticket.Importation records a
 * ticket sent by another system; it runs under a semaphore, and the saving steps run inside a
 * transaction. WebConnectVenteUpdateable.CreateMetierDebit builds a sale from a REST payload. Both
 * resolve the store and the register day through MetierJourneeVente.AutoCreateVente, create a
 * MetierDebit, attach a customer card, detail lines and payment modes, then save. Ticket imports
 * are deduplicated by the ligvte tagmeta column, and web sales by a tag made of the config prefix
 * and RefExt; WebConnectVenteId finds an existing sale for returns.
 */
using LoadResources;
using ralrifen_Clients;
using ralrifen_GestionStock;
using norroZo;
using RepCommon;
using RenviNex;
using RenviNex.Replication;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using TemplateObjet;
using evroBex;
using WebServiceCore.RestApi;
/*********************************************************************************/
//- METIER TABLE DEBIT
/*********************************************************************************/

namespace evroBex
{
    public partial class MetierDebit : CMetier
    {

        public partial class Ticket
        {
            /// <summary>
            /// Read in order by Importation, and each entry becomes one sale line on the debit.
            /// </summary>
            [Description("Détails de ventes")]
            public List<Detail> Details = new List<Detail>();

            /// <summary>
            /// Each entry becomes one payment mode; an unknown or empty type falls back to the "rg"
            /// code.
            /// </summary>
            [Description("Détails de réglement")]
            public List<Reglement> Reglements = new List<Reglement>();

            /// <summary>
            /// Keys are matched against cachemembre.cle together with MetaComportement.PrefixClient
            /// to find the customer's card; an empty list means no card is attached.
            /// </summary>
            [Description("liste des clés exterieurs du client de la vente")]
            public List<string> Cles = new List<string>();

            [Description("Détail de vente")]
            public class Detail
            {
                [Description("Gencod de la vente")]
                public string CodeBarre;

                [Description("Code de classification")]
                public string Classification;

                /// <summary>
                /// Importation reads Qte.Value without a check, so a null quantity throws and the
                /// whole import is logged and rethrown.
                /// </summary>
                [Description("Quantités vendues")]
                public int? Qte;

                /// <summary>
                /// Only overwrites the line total when set; otherwise the value computed by
                /// AddDetail is kept.
                /// </summary>
                [Description("Prix de ventes totales")]
                public decimal? PVT;

                /// <summary>
                /// Copied into DetVte.Taxe1 as given, with no conversion from a rate.
                /// </summary>
                [Description("Taxe sur le produit")]
                public decimal? Taxe;
            }

            [Description("Réglement")]
            public class Reglement
            {
                [Description("Code barre du bon")]
                public string CodeBarre;

                /// <summary>
                /// Looked up in the reglement table; "rf" and "ru" are stored as "re", and an
                /// unknown code becomes "rg".
                /// </summary>
                [Description("Code de réglement")]
                public string Type;

                /// <summary>
                /// Passed to AddModReg and, when set, also assigned to ModReg.Rg afterwards.
                /// </summary>
                [Description("Montant réglée")]
                public decimal? Rg;

                [Description("Montant réglée en devise")]
                public decimal? RgDevise;

                [Description("Date de rémise en banque demandé par le client")]
                public DateTime? DateValeur;

                [Description("Nom de la devise")]
                public string Devise;
            }

            //stockage des codes magasin / code réplication déjà trouvé
            private static Dictionary<int, long> _DicMagasin = new Dictionary<int, long> ();

            /// <summary>
            /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            /// "l'an" becomes "l''an"; null stays null.
            /// </summary>
            private static string EchapperSQL(string valeur)
            {
                return valeur?.Replace("'", "''");
            }

            /// <summary>
            /// Builds and saves one sale from Ticket. Validation and in-memory building happen
            /// first, and the transaction is opened only for the balance check, save and
            /// replication. A ticket whose TagMeta is already stored returns without any change, so
            /// repeated calls are harmless. Failures are logged and rethrown, except
            /// CancelException, which only rolls back. The store cache is static and shared by
            /// every call.
            /// </summary>
            public static void Importation(ContexteMetier ContexteMetier, MetaCentral.MetaComportement MetaComportement, Ticket Ticket)
            {
                try
                {

                    // Wait is paired with the Release in the finally block, so the early returns
                    // and the throws below also release it.
                    Semaphore.Wait();

                    // The tagmeta lookup is the deduplication key; it must run before anything is
                    // created.
                    long? NoLigVte = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_ligvte FROM ligvte WHERE tagmeta = '{0}'", EchapperSQL(Ticket.TagMeta)));
                    if (NoLigVte.HasValue)
                        return; //si un tag meta est déjà enregistré alors la vente est déjà enregistré.
                    // Date, store code and register are all required before any lookup, because
                    // each one is dereferenced with .Value further down.
                    if (!Ticket.DateValeur.HasValue)
                        throw new ArgumentNullException("Date de vente null");
                    if (!Ticket.CodeMagasin.HasValue)
                        throw new ArgumentNullException("Code magasin null");
                    if (!Ticket.Caisse.HasValue)
                        throw new ArgumentNullException("Code caisse null");

                    long? NoMagasin = null;
                    // Store numbers are cached per store code for the life of the process. Only
                    // successful lookups are added, so an unknown code is queried again on each
                    // call.
                    if(_DicMagasin.ContainsKey(Ticket.CodeMagasin.Value))
                        NoMagasin = _DicMagasin[Ticket.CodeMagasin.Value];
                    else
                    {
                        NoMagasin = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", Ticket.CodeMagasin));
                        if (NoMagasin.HasValue)
                            _DicMagasin.Add(Ticket.CodeMagasin.Value, NoMagasin.Value);
                    }
                    if (!NoMagasin.HasValue)
                        throw new ArgumentNullException("Magasin non trouvé");

                    // Gets or creates the register day for this date, store and register; it is
                    // saved before the debit is created on it.
                    MetierJourneeVente jv = MetierJourneeVente.AutoCreateVente(ContexteMetier, Ticket.DateValeur.Value, NoMagasin.Value, (short)Ticket.Caisse.Value, true, true);
                    jv.Sauvegarde(ContexteMetier, true);

                    // The cashier comes from MetaComportement.NoCaisse, not from the ticket, so
                    // that value must be configured.
                    MetierDebit d = jv.CreateDebit(ContexteMetier, MetaComportement.NoCaisse.Value, true);
                    // Stores TagMeta on the sale line, which is what the duplicate check above
                    // finds on a later call.
                    d.SetLigVteTagMeta(Ticket.TagMeta);
                    if (Ticket.Heure.HasValue)
                        d.Heure = Ticket.Heure.Value;

                    if (Ticket.Cles.Count > 0)
                    {
                        // Looks up the cards behind the external keys under the client prefix and
                        // takes the first card the query returns.
                        List<long> NoCartes = ContexteMetier.SqlQueryListInt64(string.Format("SELECT distinct no_carte FROM (SELECT ca.no_carte, ca.t_lastmodif FROM cachemembre as cm LEFT JOIN carte as ca USING(no_membre) WHERE prefix = '{1}' and cle IN({0}) ORDER BY ca.t_lastmodif) as f"
                            , StringSQL.GenerationINCote(Ticket.Cles), MetaComportement.PrefixClient));
                        if (NoCartes.Count > 0)
                            d.AddCarte(ContexteMetier, NoCartes[0]);
                        else //n'existe pas on le crée
                        {
                            // When no card matches, the customer is imported from Ticket.Client if
                            // client management is enabled, and the same query is run again;
                            // otherwise only a warning is logged and the sale goes on without a
                            // card.
                            if (Ticket.Client != null && MetaComportement.GestionClient)
                            {
                                MetierClient.Client.Importation(ContexteMetier, MetaComportement, Ticket.Client, null, true);
                                NoCartes = ContexteMetier.SqlQueryListInt64(string.Format("SELECT distinct no_carte FROM (SELECT ca.no_carte, ca.t_lastmodif FROM cachemembre as cm LEFT JOIN carte as ca USING(no_membre) WHERE prefix = '{1}' and cle IN({0}) ORDER BY ca.t_lastmodif) as f"
                                    , StringSQL.GenerationINCote(Ticket.Cles), MetaComportement.PrefixClient));
                                if (NoCartes.Count > 0)
                                    d.AddCarte(ContexteMetier, NoCartes[0]);
                                else
                                    ContexteMetier.Logs.Warning("Erreur de carte : " + StringSQL.GenerationINCote(Ticket.Cles));
                            }
                            else
                                ContexteMetier.Logs.Warning("Erreur de carte : " + StringSQL.GenerationINCote(Ticket.Cles));
                        }
                    }

                    foreach (Ticket.Detail Detail in Ticket.Details)
                    {
                        // A barcode is first normalised through the code table (type 1). The check
                        // below is repeated because this lookup may have replaced the value.
                        if (MetaCentral.TagExiste(Detail.CodeBarre))
                            Detail.CodeBarre = (string)ContexteMetier.SQLReader(string.Format("SELECT code FROM code WHERE code = '{0}' and type = 1", EchapperSQL(Detail.CodeBarre)));

                        DetVte dv = null;
                        if (MetaCentral.TagExiste(Detail.CodeBarre))
                            dv = d.AddDetail(ContexteMetier, Detail.CodeBarre, ralrifen_GestionStock.QueVeuxTu.TAction.ENREG_VENTE, Detail.Qte.Value);
                        else
                        {
                            // Lines without a usable barcode are booked on a classification found
                            // by t_coderef, falling back to MetaComportement.NoClassification.
                            long? NoClassification = null;

                            if (MetaCentral.TagExiste(Detail.Classification))
                                NoClassification = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_classification FROM classification WHERE t_coderef = '{0}'", EchapperSQL(Detail.Classification)));
                            if (!NoClassification.HasValue)
                                NoClassification = MetaComportement.NoClassification;

                            dv = d.AddDetail(ContexteMetier, NoClassification, Detail.Qte.Value);
                        }
                        // Price and tax from the ticket override what AddDetail set only when they
                        // are supplied.
                        if (Detail.PVT.HasValue)
                            dv.PVT = Detail.PVT.Value;
                        if (Detail.Taxe.HasValue)
                            dv.Taxe1 = Detail.Taxe.Value;
                    }

                    foreach (Ticket.Reglement Reglement in Ticket.Reglements)
                    {
                        string TypeReg = null;
                        if (MetaCentral.TagExiste(Reglement.Type))
                            TypeReg = (string)ContexteMetier.SQLReader(string.Format("SELECT type_reg FROM reglement WHERE type_reg = '{0}'", EchapperSQL(Reglement.Type)));

                        // An unknown or empty payment type becomes "rg"; "rf" and "ru" are folded
                        // into "re". For example, "ru" → "re" and "zz" (not found) → "rg".
                        if (TypeReg == null || TypeReg == "")
                            TypeReg = "rg";
                        if (TypeReg == "rf" || TypeReg == "ru")
                            TypeReg = "re";

                        ModReg Mr = d.AddModReg(TypeReg, Reglement.Rg);
                        if (Reglement.Rg.HasValue)
                            Mr.Rg = Reglement.Rg.Value;
                    }

                    // CheckData runs before the transaction, and its first control code decides
                    // below whether the sale may be saved.
                    List<int> CodeControl;
                    d.CheckData(ContexteMetier, out CodeControl);

                    ContexteMetier.Transaction(true);
                    try
                    {
                        // A first control code of 2 is logged as an unbalanced debit with the sale
                        // details, and the transaction is rolled back without throwing.
                        if (CodeControl.Count > 0 && CodeControl[0] == 2)
                        {
                            ContexteMetier.Logs.Warning("Erreur de débit déséquilibre : \n" + d.InfoVente()?.ToString());
                            ContexteMetier.RollBack();
                            return;
                        }

                        // The software name is set before Sauvegarde so that it is saved with the
                        // sale.
                        d.SetNomLogiciel(MetaComportement.Nom);
                        d.Sauvegarde(ContexteMetier, true);

                        // These updates run after the sale has its no_ligvte. They flag a
                        // cancellation, link the sale to the cancelled or modified ticket found by
                        // its tagmeta, and mark that original ticket as cancelled.
                        Instructions Ins = new Instructions();
                        if (Ticket.Annulation)
                            Ins.Add(new InsUpdateMagic("ligvte", new[] { new Field("annulation", true) }, d.GetPrincipalMagicField("no_ligvte")));
                        // A link tag that matches no stored ticket is ignored silently.
                        if (Ticket.TagMetaLienAnnulation != null)
                        {
                            long? NoLig = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_ligvte FROM ligvte WHERE tagmeta = '{0}'", EchapperSQL(Ticket.TagMetaLienAnnulation)));
                            if (NoLig.HasValue)
                            {
                                Ins.Add(new InsUpdateMagic("ligvte", new[] { new Field("no_ligvteann", NoLig) }, d.GetPrincipalMagicField("no_ligvte")));
                                Ins.Add(new InsUpdateMagic("ligvte", new[] { new Field("annulation", true) }, NoLig));
                            }
                        }
                        if (Ticket.TagMetaLienModification != null)
                        {
                            long? NoLig = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_ligvte FROM ligvte WHERE tagmeta = '{0}'", EchapperSQL(Ticket.TagMetaLienModification)));
                            if (NoLig.HasValue)
                                Ins.Add(new InsUpdateMagic("ligvte", new[] { new Field("no_ligvtemodif", NoLig) }, d.GetPrincipalMagicField("no_ligvte")));
                        }
                        // The updates are sent to the replicator only when there are any, targeted
                        // at the store's number as text.
                        if (Ins.Count > 0)
                            ContexteMetier.SendToReplicateur(Ins, RepCommon.Constantes.RepPriorities.MOYENNE, RepCommon.Constantes.JobTypes.REMOTE, new string[] { NoMagasin.Value.ToString() });

                        // Commit happens only after the save and the replication send both
                        // succeed.
                        ContexteMetier.Commit();
                    }
                    catch (CancelException)
                    {
                        // CancelException ends the import quietly after the rollback; the outer
                        // catch does not see it.
                        ContexteMetier.RollBack();
                    }
                    catch
                    {
                        // Any other error rolls back and is rethrown, so the outer handler logs
                        // it.
                        ContexteMetier.RollBack();
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // Every error that reaches here, including the validation throws above, is
                    // logged before it is rethrown.
                    ContexteMetier.Logs.Error(e);
                    throw e;
                }
                finally
                {
                    Semaphore.Release();
                }
            }
        }

        #region méthodes de base webconnect
        /// <summary>
        /// One payment line of a web sale. On input it is read from the request; on output
        /// CreateMetierDebit rebuilds the list from the saved payment modes.
        /// </summary>
        [RestApiDoc("", Readme = "WebConnect.Reglements")]
        public class WebConnectReglement
        {
            [RestApiDoc("Mode de règlement (types standard : CC pour carte de crédit, ES pour espèce, CH pour chèque)")]
            public string Code;
            [Description("Montant du mode de règlement")]
            public decimal Montant;
            [Description("En cas de transaction de carte bleue, identifiant de la transaction (optionnel)")]
            public string TransactionId;
            [Description("Code barre du réglement pour les bons nouvellements créés (avoir, acompte ... ) (donnée en lecture seulement)")]
            public string CodeBarre;
        }

        /// <summary>
        /// Prepaid card to spend or to reload. A null amount is passed through as null to the debit
        /// methods.
        /// </summary>
        [RestApiDoc("", Readme = "WebConnect.CartePrePayee")]
        public class WebConnectCartePrePayee
        {
            [RestApiDoc("Code barres de la carte")]
            public string Code;
            [Description("Montant à utiliser sur la carte ou de recharge. Null pour forcer la carte à sa valeur maximum")]
            public decimal? Montant;
        }

        /// <summary>
        /// REST request for a sale. CreateMetierDebit fills in defaults on the object itself
        /// (register, cashier, date, card code) and replaces Reglements with the resulting payment
        /// modes.
        /// </summary>
        [Description("Vente")]
        public class WebConnectVenteUpdateable
        {
            [Description("Référence extérieure de la vente. Cette référence doit-être unique.")]
            public string RefExt;
            [Description("Client lié à la vente, si existant")]
            public MetierClient.WebConnectClientMinimal Client;
            [Description("Magasin dans lequel enregitrer la vente")]
            public int? CodeMagasin;
            [Description("Code de la caisse, si connu")]
            public int? CodeCaisse;
            [Description("Code caissier, si connu")]
            public int? CodeCaissier;
            [Description("Si une carte de fidélité a été utilisée, code de la carte.\r\nLaissez vide pour utiliser la carte par défaut du client quand il en a une.")]
            public string CodeCarteFidelite;
            [Description("Date de la vente")]
            public DateTime? DateVente;
            [Description("Notes rapides sur la vente (50 caractères maximum)")]
            public string Memo;

            [Description("Détails de la vente")]
            public List<WebConnectDetailVente> Details = new List<WebConnectDetailVente>();
            [Description("Liste des codes des bons à utiliser pour le règlement")]
            public List<string> UtiliserBons = new List<string>();
            [Description("Détails du règlement de la vente")]
            public List<WebConnectReglement> Reglements = new List<WebConnectReglement>();
            [Description("Détails des cartes prépayé de la vente")]
            public List<WebConnectCartePrePayee> UtiliserCartePrePayees = new List<WebConnectCartePrePayee>();
            [Description("Détails des cartes prépayé à recharger")]
            public List<WebConnectCartePrePayee> RechargeCartePrePayees = new List<WebConnectCartePrePayee>();

            /// <summary>
            /// Returns the existing sale when RefExt is already tagged; otherwise it validates,
            /// resolves the cashier, store and card, adds lines, vouchers, prepaid cards and
            /// payments, and optionally saves. Lines and payments are added in that order. Errors
            /// surface as LException, and nothing is saved unless Sauvegarder is true.
            /// </summary>
            public MetierDebit CreateMetierDebit(ContexteMetier ctx, WebConnectConfig cfg, bool Sauvegarder)
            {
                //si le refext existe déjà
                if (RefExt != null && RefExt.Trim() != "")
                {
                    //on Charge la vente
                    foreach (MetierDebit m in MetierDebit.LoadTag(ctx, cfg.Prefix + "-" + RefExt))
                    {
                        // The first sale found with the tag is returned as is, so a retried
                        // request does not create a second sale.
                        return m;
                    }
                }
                // At least one of details, vouchers or payments is required; prepaid card lists
                // alone do not count.
                if ((Details == null || Details.Count == 0) && (UtiliserBons == null || UtiliserBons.Count == 0) && (Reglements == null || Reglements.Count == 0))
                    throw new LoadResources.LException("Aucun détail ou Aucun paiement n'a été spécifié");

                // A missing register code falls back to the configured one, and the result must be
                // between 0 and 99, e.g. 100 is rejected.
                if (!CodeCaisse.HasValue)
                    CodeCaisse = cfg.CodeCaisse;
                if (CodeCaisse < 0 || CodeCaisse > 99)
                    throw new LoadResources.LException("{0} n'est pas un code caisse autorisé (0 -> 99)", CodeCaisse);

                if (!CodeCaissier.HasValue)
                    CodeCaissier = cfg.CodeCaissier;
                // The cashier must exist and not be in quarantine; the query defaults to 0 when no
                // row matches, and 0 is treated as not found.
                long NoVendeur = ctx.SqlQueryScalar<long>(string.Format("SELECT no_vendeur FROM vendeur WHERE code_vendeur = {0} AND quarantaine = 0", CodeCaissier), 0);

                if (NoVendeur == 0)
                    throw new LoadResources.LException("Vendeur code {0} non trouvé", CodeCaissier);

                // Without a store code the configured store is used. A given code must map to an
                // active store and, when the config lists stores, to one of them.
                long NoMagasin = cfg.NoMagasin;
                if (CodeMagasin.HasValue)
                {
                    NoMagasin = ctx.SqlQueryScalar<long>(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0} AND quarantaine = 0", CodeMagasin), 0);
                    if (NoMagasin == 0)
                        throw new LoadResources.LException("Le magasin code {0} est introuvable !", CodeMagasin);
                    if(cfg.NoMagasins != null && !cfg.NoMagasins.Contains(NoMagasin))
                        throw new LoadResources.LException("Magasin non autorisé !");
                }
                long? NoCarte = null;
                string CodeCarte = null;
                // The customer is fetched or created first. The loops keep the number of the last
                // card and the last code of the last card, which become the defaults for the
                // loyalty card.
                if (Client != null)
                {
                    MetierClient mc = Client.GetOrCreateMetierClient(ctx, cfg);
                    if (mc != null)
                    {
                        foreach (MetierCarteClient carte in MetierCarteClient.LoadFromCarteClient(ctx, null, mc.GetMembreNoMembre()))
                        {
                            NoCarte = carte.GetCarteNoCarte();
                            foreach (MetierCarteClient.CodeCarte c in carte.GetCodes())
                            {
                                CodeCarte = c.Code;
                            }
                        }

                        if (CodeCarteFidelite == null || CodeCarteFidelite.Trim() == "")
                            CodeCarteFidelite = CodeCarte;
                    }
                }

                // A missing sale date means now, and the value is written back to DateVente.
                if (!DateVente.HasValue)
                    DateVente = DateTime.Now;
                var jv = MetierJourneeVente.AutoCreateVente(ctx, DateVente.Value, NoMagasin, (short)CodeCaisse.Value, true, true);
                // The register day is saved only when it was just created, unlike the ticket
                // import, which always saves it.
                if (jv.IsCreation())
                    jv.Sauvegarde(ctx, true);

                MetierDebit v = jv.CreateDebit(ctx, NoVendeur, false);

                // Card attachment is tried with the loyalty code, then the customer's card code,
                // then the card number, each step only when the previous one returned null. If no
                // loyalty code is set at this point, no card is attached.
                if (CodeCarteFidelite != null)
                    if (v.AddCarte(ctx, null, null, null, CodeCarteFidelite) == null)
                        if (v.AddCarte(ctx, null, null, null, CodeCarte) == null)
                            if (NoCarte.HasValue)
                                v.AddCarte(ctx, NoCarte.Value);

                // The tag uses the same prefix-RefExt form that the duplicate lookup at the top
                // reads.
                if (RefExt != null && RefExt.Trim() != "")
                    v.SetLigVteTag(cfg.Prefix + "-" + RefExt);
                if (Memo != null && Memo.Trim() != "")
                    v.SetLigVteLibelle(Memo);

                foreach (WebConnectDetailVente WCD in Details)
                {
                    // Lines with zero quantity are skipped, which also keeps the unit price
                    // division from dividing by zero.
                    if (WCD.Qte != 0)
                    {
                        DetVte dv = null;
                        if (WCD.RetourDe != null)
                        {
                            // A return line must point to an existing ticket containing the same
                            // SKU; otherwise an LException is thrown.
                            var vente = WCD.RetourDe.GetMetierDebit(ctx, cfg.Prefix);
                            if (vente == null)
                                throw new LException("Ticket {0} introuvable", WCD.RetourDe);
                            dv = v.AddRetourLien(ctx, vente, WCD.SKU, false);
                            if (dv == null)
                                throw new LException("Article {0} introuvable dans le ticket d'origine pour le retour", WCD.SKU);
                            dv.QT_Vte = WCD.Qte;
                            // The entered unit price is the gross amount before discount per unit,
                            // e.g. MontantTTC 18, RemiseTTC 2, Qte 2 gives 10.
                            dv.PVUSaisie = (WCD.MontantTTC + WCD.RemiseTTC) / WCD.Qte;
                        }
                        else
                            dv = v.AddDetail(ctx, WCD.SKU, ralrifen_GestionStock.QueVeuxTu.TAction.ENREG_VENTE, WCD.Qte, (WCD.MontantTTC + WCD.RemiseTTC) / WCD.Qte);
                        // The line status changes only for a non-standard discount type.
                        if (WCD.TypeRemise != StatutVte.STANDARD)
                            dv.Statut = WCD.TypeRemise;
                        dv.PVT = WCD.MontantTTC;
                        // The VAT rate is stored as a multiplier, e.g. TauxTVA 20 gives Taxe1
                        // 1.20.
                        if (WCD.TauxTVA.HasValue)
                            dv.Taxe1 = 1m + (WCD.TauxTVA.Value / 100);

                        // -1 means the article is not a prepaid card and needs nothing more; 0
                        // refuses the sale in this store; 1 loads the card with the line's total.
                        switch (dv.IsCPCarte())
                        {
                            case -1:
                                continue;
                            case 0:
                                throw new LException("Cette carte ne peut pas être vendue dans ce magasin : " + dv.Code);
                            case 1:
                                dv.GetCPCarte().SetCPCarteValeur(WCD.MontantTTC);
                                break;
                        }
                    }
                }

                // Each voucher, prepaid use and reload must be accepted by the debit; a null
                // result aborts the whole sale with an LException.
                if (UtiliserBons != null)
                    foreach (string bon in UtiliserBons)
                    {
                        var bonobj = v.AddBonModReg(ctx, bon);
                        if (bonobj == null)
                            throw new LException("Impossible d'ajouter le bon {0} : inexistant ou déjà utilisé", bon);
                    }
                if (UtiliserCartePrePayees != null)
                    foreach (WebConnectCartePrePayee cp in UtiliserCartePrePayees)
                    {
                        var cpobj = v.AddRegCPCarte(ctx, cp.Code, cp.Montant);
                        if (cpobj == null)
                            throw new LException("Impossible d'ajouter la carte prépayé {0} : inexistant ou déjà utilisé", cp.Code);
                    }
                if (RechargeCartePrePayees != null)
                    foreach (WebConnectCartePrePayee cp in RechargeCartePrePayees)
                    {
                        var cpobj = v.AddRechargeCPCarte(ctx, cp.Code, cp.Montant);
                        if (cpobj == null)
                            throw new LException("Impossible de recharger la carte prépayé {0} : inexistant ou déjà utilisé", cp.Code);
                    }

                if (Reglements != null)
                    foreach (WebConnectReglement R in Reglements)
                    {
                        // R.Code must not be null, as ToLower is called on it. Codes that stand
                        // for internal mechanisms are refused, case-insensitively, before
                        // AddModReg is called.
                        switch (R.Code.ToLower())
                        {
                            //interdire de donner ces codes de réglement directement, cela permet de documenter les moyens de paiement sous jacent sans éffet
                            case "rf": //releve financier
                            case "ru": //releve unitaire
                            case "cpp": //carte prépayé
                            case "rpp": //carte prépayé
                            case "epa": //emission_bon
                            case "era": //emission_bon
                            case "ra": //réglement acompte
                            case "rc": //réglement client
                            case "fc": //financement client
                            case "rh": //règlement hypothèque
                            case "rhe": //règlement hypothèque enlevé
                            case "aes": //acompte établi sur
                            case "at": //avoir à terme
                            case "rb": //retour bon
                            case "da": //déduction d'acompte
                            case "rr": //remboursement d'acompte
                            case "rp": //remboursement point de fidélité
                                throw new LException("Code de règlement {0} non autorisé !", R.Code.ToUpper());
                        }

                        // AddModReg returning null means the code is unknown; the transaction id
                        // is trimmed and kept only when it is not blank.
                        ModReg M = v.AddModReg(R.Code, R.Montant);
                        if (M == null)
                            throw new LException("Code de règlement {0} inconnu", R.Code.ToUpper());
                        if (R.TransactionId != null && R.TransactionId.Trim() != "")
                            M.TransacId = R.TransactionId.Trim();
                    }
                v.SetNomLogiciel(cfg.Nom);

                // Without Sauvegarder the debit is only built in memory, but Reglements is still
                // rebuilt from it below.
                if (Sauvegarder)
                {
                    v.Sauvegarde(ctx, true);
                }
                // Reglements is replaced by the debit's resulting payment modes, leaving out
                // return vouchers and the prepaid modes "cpp" and "rpp". A voucher issued by a
                // mode fills CodeBarre, which is otherwise empty.
                Reglements = new List<WebConnectReglement>();
                foreach (var mr in v.GetModRegs(true, null))
                {
                    if (!mr.IsBonRetour && mr.Type_Reg!="cpp" && mr.Type_Reg!="rpp")
                    {
                        Reglements.Add(new WebConnectReglement()
                        {
                            Code = mr.Type_Reg,
                            Montant = mr.Rg,
                            TransactionId = mr.TransacId??"",
                            CodeBarre=mr.GetMetierEmissionBon()?.GetBonCode()??""
                        });
                    }
                }
                return v;
            }
        }

        /// <summary>
        /// One article line of a web sale. Qte defaults to 1, and a negative quantity with RetourDe
        /// marks a return.
        /// </summary>
        public class WebConnectDetailVente
        {
            [Description("Code barres de l'article, peut être un EAN fournisseur")]
            public string SKU;
            [Description("Dans le cas d'un retour, une des données permettant d'identifier ce dernier, et quantité ci-dessous négative")]
            public WebConnectVenteId RetourDe;
            [Description("Quantité")]
            public int Qte = 1;
            [Description("Montant total TTC, remises inclues")]
            public decimal MontantTTC;
            [Description("Montant total TTC des remises accordées")]
            public decimal RemiseTTC;
            [Description("Type de remise (solde, promo, caisse, ...)")]
            public StatutVte TypeRemise;
            /// <summary>
            /// Null leaves the tax as AddDetail set it; a value is a percentage.
            /// </summary>
            [Description("Taux de TVA appliqué ou vide pour TVA automatique")]
            public decimal? TauxTVA = null;
        }

        /// <summary>
        /// Identifies an existing sale by ticket number, formatted ticket code or external
        /// reference.
        /// </summary>
        [Description("Identifiant d'une vente")]
        public class WebConnectVenteId
        {
            [Description("Numéro unique du ticket créée")]
            public long? NoTicket = null;
            [Description("Code unique du ticket créée (Numéro ticket formaté)")]
            public string CodeTicket = null;
            [Description("Référence extérieure de la vente. Cette référence doit-être unique.")]
            public string RefExt = null;

            /// <summary>
            /// Fields are tried in a fixed order: NoTicket, then CodeTicket, then RefExt. The first
            /// field that is set decides, and if it matches no sale the result is null without
            /// trying the others.
            /// </summary>
            public MetierDebit GetMetierDebit(ContexteMetier ctx, string prefixKey)
            {
                if (NoTicket.HasValue)
                {
                    var v = MetierDebit.LoadLigVte(ctx, NoTicket.Value);
                    // The ticket number is loaded directly, and a result still in creation state
                    // means no sale exists with that number.
                    if (!v.IsCreation())
                        return v;
                    return null;
                }
                if (CodeTicket != null && CodeTicket != "")
                {
                    // The formatted code is turned back into a ticket number through
                    // ProcedureFormatage.PCodeRevert before loading.
                    var v = MetierDebit.LoadLigVte(ctx, ProcedureFormatage.PCodeRevert(CodeTicket));
                    if (!v.IsCreation())
                        return v;
                    return null;
                }
                if (RefExt != null && RefExt != "")
                {
                    // The reference is looked up with the same prefix-RefExt tag that
                    // CreateMetierDebit writes, and the first match is returned.
                    foreach (MetierDebit d in MetierDebit.LoadTag(ctx, prefixKey + "-" + RefExt))
                    {
                        return d;
                    }
                    return null;
                }
                return null;
            }

            /// <summary>
            /// Joins the non-empty identifiers with ", ", e.g. NoTicket 42 and RefExt "A1" give
            /// "42, A1"; it is used in the return error message.
            /// </summary>
            public override string ToString()
            {
                List<string> txts = new List<string>();
                if (NoTicket.HasValue)
                    txts.Add(NoTicket.ToString());
                if (CodeTicket != null && CodeTicket != "")
                    txts.Add(CodeTicket);
                if (RefExt != null && RefExt != "")
                    txts.Add(RefExt);
                return string.Join(", ", txts);
            }
        }
        #endregion
    }
}
