/*
 * Holds the ticket row _LigVte with its detvte and modreg child tables, plus a ModReg list kept
 * beside the modreg rows. A ticket is either built new for a sales day or reloaded from the
 * database with its payments, vouchers and card. Attaching a card clears the previous client,
 * which also removes the payments tied to it. Payment helpers add cash-type, voucher and
 * prepaid-card payments against the amount still due. Saving refreshes the header and, on creation
 * only, queues stock, card, voucher, prepaid-card and signature instructions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using LoadResources;
using ralrifen_Clients;
using ralrifen_GestionStock;
using ralrifen_GestionStock.QueVeuxTu;
using RenviNex;
using RenviNex.Replication;
using RepCommon;
using RepMetier;
using norroZo;

namespace evroBex
{
    // Ticket de vente (ligvte) avec ses lignes (detvte) et ses règlements (modreg) ; la sauvegarde envoie aussi
    // les mises à jour de la carte de fidélité, des bons repris et des cartes prépayées.
    public partial class MetierDebit : CMetier
    {
        public partial class Ticket
        {
            public string TagMeta;
            public DateTime? DateValeur;
            public int? CodeMagasin;
            public int? Caisse;
            public DateTime? Heure;
            public MetierClient.Client Client;
            public bool Annulation;
            public string TagMetaLienAnnulation;
            public string TagMetaLienModification;
            // Un import à la fois : l'existence d'un tagmeta est vérifiée avant d'écrire.
            static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Definition of the detvte table. Each line gets article→libtaille, critmod→modele and
        /// vterfs child tables, which AddDetail reads through GetTable. The four underscore fields
        /// are marked as neither read nor written. A new row starts with quarantine 0, maj set to
        /// AReporter and flag 0.
        /// </summary>
        class RefDetVte : TRefTable
        {
            public RefDetVte() : base("detvte")
            {
                EvConstruction += (s, e) =>
                {
                    new TClassTable(new TClassTable(e.Parent, new TRefTable("article")), new TRefTable("libtaille"));
                    new TClassTable(new TClassTable(e.Parent, new TRefTable("critmod")), new TRefTable("modele"));
                    new TClassTable(e.Parent, new TRefTable("vterfs"));
                    e.Parent.Comportement.Force(TypeRW.None, "_cadeau", "_freepry", "_pvtforce", "_cpcarte");
                };
                EvAddNewClassTable += (s, e) =>
                {
                    e.ClassTable["quarantaine"] = 0;
                    e.ClassTable["maj"] = (int)OpMaj.AReporter;
                    e.ClassTable["flag"] = 0;
                };
            }
        }

        /// <summary>
        /// Created by NewClass; every other member reads or writes the ticket through it.
        /// </summary>
        TClassTable _LigVte;
        MetierJourneeVente _MetierJourneeVente;
        /// <summary>
        /// Quantity per article, rebuilt on every GetDetVtes call.
        /// </summary>
        readonly Dictionary<long, int> _DicVte = new Dictionary<long, int>();
        /// <summary>
        /// Kept in step with the modreg rows by AddModReg and LoadLigVte. Totals and payment
        /// lookups read this list, not the table.
        /// </summary>
        internal readonly List<ModReg> _ModRegs = new List<ModReg>();
        int _GroupeEdit;
        /// <summary>
        /// Points on the card when it was attached, set by AddCarte and reset by ClearClient.
        /// </summary>
        int _Totalpoint;
        long? _NoVendeur;
        ListeBons _ListeBons;
        EnComptes _EnComptes;
        List<MetierCPCarte> _ListeCPCarte;
        List<Recent> _ListRecent;

        public MetierCarteClient MetierCarteClient { get; private set; }
        public MetierJourneeVente MetierJourneeVente => _MetierJourneeVente;
        public DateTime Heure { get { return Convert.ToDateTime(_LigVte["heure"]); } set { _LigVte["heure"] = value; } }

        /// <summary>
        /// Used only by LoadLigVte, which fills the fields from the database.
        /// </summary>
        MetierDebit()
        {
        }

        /// <summary>
        /// Sets the header defaults of a new ticket: its sales day, seller, local time, not
        /// cancelled, the import flag and quarantine 0.
        /// </summary>
        public MetierDebit(MetierJourneeVente JourneeVente, long NoVendeur, bool Importation)
        {
            _MetierJourneeVente = JourneeVente;
            _NoVendeur = NoVendeur;
            _LigVte["no_entvte"] = JourneeVente.GetEntVteNo();
            _LigVte["no_vendeur"] = NoVendeur;
            _LigVte["heure"] = DateTime.Now;
            _LigVte["annulation"] = false;
            _LigVte["importation"] = Importation;
            _LigVte["quarantaine"] = 0;
        }

        /// <summary>
        /// The ticket is a single ligvte root with detvte lines (RefDetVte) and modreg payments as
        /// children.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _LigVte = new TClassTable(Parent, new TRefTable("ligvte"), ContexteCMetier);
            _LigVte.AddTables(new RefDetVte());
            _LigVte.AddTables(new TRefTable("modreg"));
            return new[] { _LigVte };
        }

        #region Chargement

        /// <summary>
        /// Returns the object even when no ticket is found, with nothing loaded. Each modreg row is
        /// paired with the day's Reglement of the same number, and First throws if none matches. A
        /// payment with no_bon also gets its voucher, and a ticket with no_carte gets its card.
        /// </summary>
        public static MetierDebit LoadLigVte(ContexteMetier ctx, long NoLigVte)
        {
            MetierDebit d = new MetierDebit();
            if (d.Load(ctx, new ChampWhere("ligvte", "no_ligvte = " + NoLigVte)))
            {
                d._MetierJourneeVente = MetierJourneeVente.Load(ctx, Convert.ToInt64(d._LigVte["no_entvte"]));
                d._NoVendeur = (long?)d._LigVte["no_vendeur"];
                d._LigVte.GetTables("detvte").Load(ctx);
                d._LigVte.GetTables("modreg").Load(ctx);
                foreach (TClassTable mr in d._LigVte.GetTables("modreg").Lignes)
                {
                    MetierJourneeVente.Reglement r = d._MetierJourneeVente.Reglements.Values.First(x => x.No == Convert.ToInt64(mr["no_reglement"]));
                    ModReg m = new ModReg(d, mr, r.Type, r.Comportement);
                    if (mr["no_bon"] != null)
                        m._Bon = LoadBons(ctx, "b.no_bon = " + mr["no_bon"]).FirstOrDefault();
                    d._ModRegs.Add(m);
                }
                if (d._LigVte["no_carte"] != null)
                    d.MetierCarteClient = MetierCarteClient.LoadFromCarteClient(ctx, Convert.ToInt64(d._LigVte["no_carte"]));
            }
            return d;
        }

        // Tickets de cette référence extérieure (ligvte.tag).
        public static List<MetierDebit> LoadTag(ContexteMetier ctx, string Tag)
        {
            // Only tickets not in quarantine, in number order, each fully loaded through
            // LoadLigVte.
            return ctx.SqlQueryListInt64($"SELECT no_ligvte FROM ligvte WHERE quarantaine = 0 AND tag = '{Tag.Replace("'", "''")}' ORDER BY no_ligvte").Select(n => LoadLigVte(ctx, n)).ToList();
        }

        /// <summary>
        /// Where is appended after the quarantine test, so callers pass only extra conditions on
        /// the b and c aliases. The code is trimmed, and a null member or validity date becomes
        /// null.
        /// </summary>
        static ListeBons LoadBons(ContexteMetier ctx, string Where)
        {
            ListeBons l = new ListeBons();
            ctx.SQLReader("SELECT b.no_bon, c.code, b.montant, b.no_membre, b.date_validite FROM bon AS b JOIN code AS c USING(no_code) WHERE b.quarantaine = 0 AND " + Where + " ORDER BY b.no_bon", d =>
            {
                var r = d.DataReader;
                l.Add(new MetierBon { No = r.GetInt64(0), Code = r.GetString(1).Trim(), Montant = r.GetDecimal(2), NoMembre = r.IsDBNull(3) ? (long?)null : r.GetInt64(3), DateValidite = r.IsDBNull(4) ? (DateTime?)null : r.GetDateTime(4) });
            });
            return l;
        }

        /// <summary>
        /// A voucher is usable when it has not been returned and either has no validity date or is
        /// valid on or after the sale date.
        /// </summary>
        string _BonValide => $"b.n_retour = 0 AND (b.date_validite IS NULL OR b.date_validite >= '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}')";

        ListeBons LoadListeBons(ContexteMetier ctx, List<long> NoMembres)
        {
            return LoadBons(ctx, $"b.no_membre IN({StringSQL.GenerationIN(NoMembres)}) AND {_BonValide}");
        }

        /// <summary>
        /// Balance of advance payments: 'ra' amounts add and 'da' amounts subtract, and cancelled
        /// tickets are ignored. For example, ra 50 and da 20 give 30; no rows give 0.
        /// </summary>
        EnComptes LoadEnComptes(ContexteMetier ctx, List<long> NoMembres)
        {
            return new EnComptes
            {
                Acomptes = Convert.ToDecimal(ctx.SQLReader($@"SELECT COALESCE(SUM(CASE WHEN r.type_reg = 'ra' THEN mr.rg ELSE -mr.rg END), 0) FROM modreg AS mr JOIN reglement AS r USING(no_reglement)
                    JOIN ligvte AS l USING(no_ligvte) WHERE r.type_reg IN('ra', 'da') AND mr.quarantaine = 0 AND NOT l.annulation AND l.no_membre IN({StringSQL.GenerationIN(NoMembres)})"))
            };
        }

        /// <summary>
        /// The ten most recent non-cancelled tickets of these members, up to the sale date, or up
        /// to today when no date is given.
        /// </summary>
        List<Recent> LoadTicketRecent(ContexteMetier ctx, DateTime? DateVte, List<long> NoMembres)
        {
            List<Recent> l = new List<Recent>();
            ctx.SQLReader($@"SELECT l.no_ligvte, e.date_vte, COALESCE(l.total, 0) FROM ligvte AS l JOIN entvte AS e USING(no_entvte) WHERE l.quarantaine = 0 AND NOT l.annulation
                AND l.no_membre IN({StringSQL.GenerationIN(NoMembres)}) AND e.date_vte <= '{StringSQL.FormatSQLDate(DateVte ?? DateTime.Today)}' ORDER BY e.date_vte DESC, l.no_ligvte DESC LIMIT 10",
                d => l.Add(new Recent { No_LigVte = d.DataReader.GetInt64(0), DateVte = d.DataReader.GetDateTime(1), Total = d.DataReader.GetDecimal(2) }));
            return l;
        }

        List<MetierCPCarte> LoadListCPCarte(ContexteMetier ctx, List<long> NoMembres)
        {
            return MetierCPCarte.Load(ctx, $"cp.no_membre IN({StringSQL.GenerationIN(NoMembres)})");
        }

        #endregion

        #region Client

        public bool IsCarte()
        {
            return MetierCarteClient != null;
        }

        public bool IsMembre()
        {
            return IsCarte() && MetierCarteClient.IsMembre();
        }

        // Retire la carte du ticket et les règlements qui dépendaient du client.
        public void ClearClient()
        {
            lock (this)
            {
                MetierCarteClient = null;
                _ListeBons = null;
                _EnComptes = null;
                _ListeCPCarte = null;
                _ListRecent = null;
                _Totalpoint = 0;
            }
            _LigVte["no_carte"] = null;
            _LigVte["no_membre"] = null;
            SuppressionRegClient();
        }

        // Met la carte (par numéro, membre, famille ou code) sur le ticket ; null si aucune carte valide.
        public MetierCarteClient AddCarte(ContexteMetier ctx, long? No_Carte = null, long? No_Membre = null, long? No_FamilleClient = null, string CodeCarte = null)
        {
            // Without any key, nothing is changed and null is returned.
            if (No_Carte == null && No_Membre == null && No_FamilleClient == null && string.IsNullOrWhiteSpace(CodeCarte))
                return null;
            // LoadFromCarteClient clears the current client first, so a failed search still leaves
            // the ticket without a card. Null cards and cards not valid for this store and date
            // are skipped.
            MetierCarteClient c = LoadFromCarteClient(ctx, No_FamilleClient, No_Membre, No_Carte, CodeCarte?.Trim()).FirstOrDefault(x => x != null && x.IsCarteValide(_MetierJourneeVente.GetEntVteNoMagasin(), _MetierJourneeVente.GetEntVteDateVte()));
            if (c == null)
                return null;
            MetierCarteClient = c;
            // The card's points, its number and its member are copied onto the ticket.
            _Totalpoint = c.GetCartePoint();
            _LigVte["no_carte"] = c.GetCarteNoCarte();
            _LigVte["no_membre"] = c.GetCarteClientNoMembre();
            return c;
        }

        #endregion

        #region Lignes

        public long? GetVendeur()
        {
            return _NoVendeur;
        }

        // Refuse un article retiré de la vente (modèle en quarantaine).
        void Filtrage(ContexteMetier ctx, DetVte Ligne)
        {
            // A line with no model loaded passes; only a model whose quarantine is nonzero is
            // refused.
            TClassTable modele = Ligne._DetVte.GetTable("modele");
            if (modele.IsPrimaryKey && Convert.ToInt32(modele["quarantaine"] ?? 0) != 0)
                throw new LException("Le modèle {0} est retiré de la vente", modele["code_modele"]);
        }

        // Recalcule le total des lignes dont le total n'a pas été donné.
        void ValidePromo()
        {
            foreach (DetVte l in GetDetVtes())
                l.CalculTotal();
        }

        // Prix promotionnel de l'article à la date de vente, 0 sans promotion.
        decimal P_PVP(ContexteMetier ContexteMetier, long no_article)
        {
            // Same database function as P_PVS, with the flags reversed. A null result becomes 0.
            return Convert.ToDecimal(ContexteMetier.SQLReader($"SELECT returnsolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, false, true, false, true, '')") ?? 0m);
        }

        // Retour d'un article d'un ticket d'origine, lié à ce ticket ; null si l'article n'y est pas.
        public DetVte AddRetourLien(ContexteMetier ctx, MetierDebit Origine, string Code, bool Defectueux)
        {
            // Lines match on their code with spaces and leading zeros removed, so "00123" on the
            // origin ticket matches "123".
            Code = Code.Trim().TrimStart('0');
            DetVte o = Origine.GetDetVtes().FirstOrDefault(l => (l.Code ?? "").Trim().TrimStart('0') == Code);
            if (o == null)
                return null;
            // A line with a model is rebuilt through the core overload as a return, with quantity
            // -1 and the origin price. Otherwise it goes through the sub-family overload with the
            // same quantity and price.
            DetVte dv = o._DetVte["no_critmod"] != null ? AddDetail(ctx, Convert.ToInt64(o._DetVte["no_critmod"]), (long?)o._DetVte.GetTable("libtaille")?["no_libtaille"], (long?)o._DetVte["no_article"], o.Code, TAction.cProduitsEnRetour, -1, o.PV)
                : AddDetail(ctx, (long?)o._DetVte["no_sous_famille"], -1, o.PV, o.Code);
            dv.Defectueux = Defectueux;
            // Links the new line to the origin ticket's number.
            dv._DetVte["no_ligvteretour"] = Origine._LigVte["no_ligvte"];
            return dv;
        }

        #endregion

        #region Règlements

        public List<ModReg> GetModRegs(bool NonNuls, string Type_Reg = null)
        {
            // Returns a new list. NonNuls drops zero amounts, and Type_Reg, when given, keeps only
            // that type.
            return _ModRegs.Where(m => (!NonNuls || m.Rg != 0) && (Type_Reg == null || m.Type_Reg == Type_Reg)).ToList();
        }

        public ModReg RechercherReg(ComportementReglement Comportement)
        {
            // Only the first payment with this behaviour is returned; later ones of the same
            // behaviour are not seen.
            return _ModRegs.FirstOrDefault(m => m.TypeReglement == Comportement);
        }

        public decimal GetTotal()
        {
            return GetDetVtes().Sum(l => l.PVT);
        }

        public decimal GetResteARegler()
        {
            // Total of the lines minus every payment. For example, a total of 100 with payments of
            // 60 and 25 leaves 15; the result is negative when overpaid.
            return GetTotal() - _ModRegs.Sum(m => m.Rg);
        }

        // Règlement de ce type (reglement.type_reg), du montant restant dû si Rg est null ; null si le type est inconnu.
        public ModReg AddModReg(string Type_Reg, decimal? Rg)
        {
            MetierJourneeVente.Reglement r;
            // The type is trimmed before the lookup among the sales day's payment types.
            if (Type_Reg == null || !_MetierJourneeVente.Reglements.TryGetValue(Type_Reg.Trim(), out r))
                return null;
            // With no amount, the payment covers what is still due. For example, 15 due gives a
            // payment of 15.
            decimal montant = Rg ?? GetResteARegler();
            TClassTable l = _LigVte.GetTables("modreg").AddNewClassTable();
            l["no_reglement"] = r.No;
            l["quarantaine"] = 0;
            ModReg m = new ModReg(this, l, r.Type, r.Comportement) { Rg = montant };
            _ModRegs.Add(m);
            return m;
        }

        // Reprise d'un bon valide non encore utilisé, pour son montant ; null sinon.
        public ModReg AddBonModReg(ContexteMetier ctx, string Code)
        {
            // Looks for a voucher code (code type 4) that is still usable. The same voucher cannot
            // be taken twice on one ticket.
            MetierBon b = LoadBons(ctx, $"c.type = 4 AND c.code = '{Code.Trim().Replace("'", "''")}' AND {_BonValide}").FirstOrDefault();
            if (b == null || _ModRegs.Any(m => m._Bon?.No == b.No))
                return null;
            // Uses type "rb". If the day has no such type, null comes back and the voucher stays
            // unlinked.
            ModReg mr = AddModReg("rb", b.Montant);
            if (mr != null)
            {
                mr._Bon = b;
                mr._ModReg["no_bon"] = b.No;
            }
            return mr;
        }

        // Paiement par carte prépayée, du montant donné ou de ce qu'elle couvre du reste dû ; null si inconnue ou insuffisante.
        public ModReg AddRegCPCarte(ContexteMetier ctx, string Code, decimal? Montant)
        {
            MetierCPCarte cp = MetierCPCarte.LoadFromCode(ctx, Code);
            // Amount of this card already used on the ticket, so two payments cannot together
            // exceed its value.
            decimal engage = cp == null ? 0 : _ModRegs.Where(m => m.MetierCPCarte?.No == cp.No).Sum(m => m.Rg);
            // For example, a card worth 50 with 20 already used and 40 due gives Min(30, 40) = 30.
            // An explicit amount above 30 is refused.
            decimal montant = Montant ?? Math.Min(cp?.Valeur - engage ?? 0, GetResteARegler());
            if (cp == null || montant <= 0 || montant > cp.Valeur - engage)
                return null;
            return _LienCPCarte(AddModReg("cpp", montant), cp);
        }

        // Recharge d'une carte prépayée, du montant donné ou jusqu'à sa valeur maximum ; null si inconnue ou pleine.
        public ModReg AddRechargeCPCarte(ContexteMetier ctx, string Code, decimal? Montant)
        {
            MetierCPCarte cp = MetierCPCarte.LoadFromCode(ctx, Code);
            // By default the card is filled up to its maximum. For example, a maximum of 100 with
            // a value of 70 gives 30.
            decimal montant = Montant ?? (cp == null ? 0 : cp.ValeurMax - cp.Valeur);
            if (cp == null || montant <= 0 || montant > cp.ValeurMax - cp.Valeur)
                return null;
            // Stored as a negative payment (-30 in the example), which raises the amount still due
            // by the recharge.
            return _LienCPCarte(AddModReg("rpp", -montant), cp);
        }

        /// <summary>
        /// Links the payment to the card in memory and in the row. A null payment, from an unknown
        /// type, passes through as null.
        /// </summary>
        ModReg _LienCPCarte(ModReg mr, MetierCPCarte cp)
        {
            if (mr != null)
            {
                mr.MetierCPCarte = cp;
                mr._ModReg["no_cpcarte"] = cp.No;
            }
            return mr;
        }

        #endregion

        #region Ticket

        public void SetLigVteTagMeta(string TagMeta) => _LigVte["tagmeta"] = TagMeta;
        public void SetLigVteTag(string Tag) => _LigVte["tag"] = Tag;
        /// <summary>
        /// Labels longer than 50 characters are cut to 50.
        /// </summary>
        public void SetLigVteLibelle(string Libelle) => _LigVte["libelle"] = Libelle.Length > 50 ? Libelle.Substring(0, 50) : Libelle;
        public void SetNomLogiciel(string Nom) => _LigVte["nom_logiciel"] = Nom;

        // Clé du ticket (Champ = no_ligvte) pour une instruction qui le suit.
        public MagicField GetPrincipalMagicField(string Champ)
        {
            return _LigVte.GetMagicField();
        }

        // Résumé du ticket : lignes et règlements.
        public string InfoVente()
        {
            // One line per detail and per payment, then the total and the amount paid.
            StringBuilder sb = new StringBuilder();
            foreach (DetVte l in GetDetVtes())
                sb.AppendLine($"{l.Code} x{l.QT_Vte} : {l.PVT}");
            foreach (ModReg m in _ModRegs)
                sb.AppendLine($"{m.Type_Reg} : {m.Rg}");
            sb.Append($"Total {GetTotal()}, réglé {_ModRegs.Sum(m => m.Rg)}");
            return sb.ToString();
        }

        // Points gagnés par le ticket (montant payé hors cadeaux et ventes en points).
        public int GetPointGagne()
        {
            // A simple card earns nothing.
            if (!IsCarte() || MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.cCarteSimple)
                return 0;
            decimal paye = GetDetVtes().Where(l => l.InfoCadeaux == null && !l.VenteEnPoint).Sum(l => l.PVT);
            // Points are the paid amount times the rate, rounded down. For example, 37.60 at 1
            // point per unit gives 37.
            return (int)Math.Floor(paye * MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().PointParEuro);
        }

        [ErreurAttribut("1 : ticket vide ; 2 : ticket déséquilibré")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Only one code is reported: 1 for a ticket with no lines and no payments, otherwise 2
            // when the amount due is 0.005 or more either way.
            List<int> l = new List<int>();
            if (GetDetVtes().Count == 0 && _ModRegs.Count == 0)
                l.Add(1);
            else if (Math.Abs(GetResteARegler()) >= 0.005m)
                l.Add(2);
            return l;
        }

        // Sauvegarde le ticket ; à sa création, dans le même envoi : report des lignes en stock, carte de fidélité,
        // bons repris, cartes prépayées et signature du ticket (NF525).
        public new NoReturns Sauvegarde(ContexteMetier ctx, bool Controle = true)
        {
            // The sales day and the total are written just before saving, so the stored total
            // matches the current lines.
            _LigVte["no_entvte"] = _MetierJourneeVente.GetEntVteNo();
            _LigVte["total"] = GetTotal();
            return base.Sauvegarde(ctx, Controle);
        }

        protected override void AddInstructionsSuite(ContexteMetier ctx, Instructions ins)
        {
            // Follow-up instructions are added only when the ticket is created; an update sends
            // none.
            if (!IsCreation())
                return;
            foreach (DetVte l in GetDetVtes())
                ins.Add(new InstMajDetvteMagic(l._DetVte.GetMagicField()));
            if (IsCarte())
            {
                List<DetVte> lignes = GetDetVtes();
                // The card gets this ticket's total, article count, one visit and net points. For
                // example, 37 earned minus 20 used gives 17.
                ins.Add(new InstMajCarte(MetierCarteClient.GetCarteNoCarte().ToString())
                {
                    Date_Vte = _MetierJourneeVente.GetEntVteDateVte(),
                    Vente = GetTotal(), TotalVente = GetTotal(),
                    N_Article = lignes.Sum(l => l.QT_Vte), TotalArticle = lignes.Sum(l => l.QT_Vte),
                    N_Passage = 1, TotalPassage = 1,
                    N_Point = GetPointGagne() - GetTotalPointUse(),
                    MontantCadeaux = GetTotalMontanBonCadeaux(),
                });
            }
            foreach (ModReg m in _ModRegs.Where(m => m._Bon != null))
                ins.Add(new InstMajBon(m._Bon.No));
            // Each prepaid payment changes the card by -Rg: a payment of 30 takes 30 off, and a
            // recharge stored as -30 adds 30. A sold prepaid-card line adds its sold value.
            foreach (var cp in _ModRegs.Where(m => m.MetierCPCarte != null).Select(m => new { m.MetierCPCarte.No, Montant = -m.Rg })
                .Concat(GetDetVtes().Where(l => l.IsCPCarte() == 1 && l.GetCPCarte().ValeurVendue != null).Select(l => new { l.GetCPCarte().No, Montant = l.GetCPCarte().ValeurVendue.Value })))
                ins.Add(new InstSQL($"UPDATE cpcarte SET valeur = valeur + {StringSQL.FormatSQLDecimal(cp.Montant)} WHERE no_cpcarte = {cp.No}"));
            // Signing is queued last, after every other update of the ticket.
            ins.Add(new InsSignerVente("ligvte", _LigVte.GetMagicField()));
        }

        #endregion
    }
}
