/*
 * A customer-mailing campaign object built on one `mailing` row, whose campaign settings live as
 * `MailingParams` XML in its `params` column. `LoadMailing` reads the row, parses the parameters
 * and records the client condition they produce. Screens then edit `_Params` through the filter
 * methods. `Sauvegarde` writes the XML back, and `AddInstructionsSuite` rebuilds the
 * `mailingmembre` rows only when the condition differs from the recorded one. Once the campaign
 * has a number, `CalculBons` attaches vouchers to its members, `GetInfoMailing` computes cached
 * statistics and per-day sales, and `SetEnvoiPublicPostage` turns the members' mobile numbers into
 * an SMS job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Filters;
using norroZo.Utilitaire;
using RenviNex;
using RenviNex.Replication;
using RepCommon;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace ralrifen_GestionStock.Metier.Client
{
    // Codes des contrôles d'une campagne ; CheckData de MetierMailing les rend aussi en entier (1 = nom, 2 = méthodes, 5 = nom déjà pris).
    public enum EnumErrorDeCheckData
    {
        MAILING_LIBELLE = 1,
        MAILING_METHODES = 2,
        MAILING_BON_PARAM_MONNAIE = 3,
        MAILING_BON_PARAM_MONTANT = 4,
        MAILING_LIBELLE_EXISTE = 5,
    }

    /// <summary>
    /// Event data for the interface version of `CheckData`: the handler reads `Erreur` and sets
    /// `ForceValidation` to accept that error anyway.
    /// </summary>
    public class CheckDataMailingEventArgs : EventArgs
    {
        public EnumErrorDeCheckData Erreur;
        public bool ForceValidation;
    }

    // Ce que les écrans de sélection des clients, des bons et des SMS demandent à une campagne.
    public interface IMetierFiltreMailing
    {
        MetierMailing.MailingParams GetMailingParams();
        List<MetierMailing.MailingFilter> GetMailingFilters();
        void AddFilters(bool Add, FilterComponent Filtre, IParamsValues UserParams);
        void RemoveFilters(MetierMailing.MailingFilter Filtre);
        List<MetierMailing.InfoMailing> GetInfoMailing(ContexteMetier ctx, bool Refresh);
        bool CheckData(ContexteMetier ctx, EventHandler<CheckDataMailingEventArgs> Erreur);
        bool SupportEnvoie { get; }
        void Sauvegarde(ContexteMetier ctx, bool Controle);
        void InitSMS(ContexteMetier ctx);
        SendSMS.Travail SetEnvoiPublicPostage(ContexteMetier ctx, string Texte, bool EnvoiAuto);
        SendSMS SendSMS { get; }
    }

    // Campagne de publipostage : ligne mailing (paramètres en XML), ses clients (mailingmembre) et leurs bons de remise.
    public class MetierMailing : CMetier, IMetierFiltreMailing
    {
        /// <summary>
        /// Base FROM clause shared by filters and member queries, with `membre` aliased `m`. The
        /// LEFT JOIN on `carte` (and the diffusion links) can yield several rows per member, which
        /// is why the member selects use DISTINCT.
        /// </summary>
        public const string ClientsFrom = "FROM membre AS m LEFT JOIN clidiffusionlien AS cdf USING(no_membre) LEFT JOIN clidiffusion AS df USING(no_clidiffusion) "
            + "LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) LEFT JOIN adresses AS ad ON(ad.no_adresses = fc.no_adresses) "
            + "LEFT JOIN carte AS c ON (c.no_membre = m.no_membre) ";

        /// <summary>
        /// Delivery methods chosen for a campaign; `ListCheckData` requires at least one in
        /// `MailingParams.Methods`.
        /// </summary>
        public enum TypeEnvoi { TelPortable, PaierieSMS, Courrier, Email, Export8e7, DuplicataTxt, Excel, CSV, CSV2 }
        public enum TypeDeBon { FIXE, POURCENTAGE, POURCENTAGE_100 }
        public enum TypeDeDateDeValidite { SANS_LIMITE, DATE_FIXE, NOMBRE_DE_JOURS }

        /// <summary>
        /// Placeholders offered for SMS texts; `SetEnvoiPublicPostage` replaces the matching
        /// `#Nom#`, `#Prenom#`, `#MontantBon#` and `#ValiditeBon#` tags.
        /// </summary>
        public enum ChampSMS
        {
            [Description("Nom")] Nom,
            [Description("Prénom")] Prenom,
            [Description("Montant du bon")] MontantBon,
            [Description("Validité du bon")] ValiditeBon,
        }

        // Champs exportables : [Description] = titre de colonne, [Category] = chemin "A\B" dans l'arbre (Zero = racine, exclue).
        public enum ChampExport
        {
            [Description(" "), Category(" ")] Zero,
            [Description("Code adhérent"), Category("Client")] CodeAdherent,
            [Description("N° client"), Category("Client")] NoMembre,
            [Description("Nom et prénom"), Category("Client")] NomPrenom,
            [Description("Nom"), Category("Client")] Nom,
            [Description("Prénom"), Category("Client")] Prenom,
            [Description("E-mail"), Category("Client\\Contact")] Mail,
            [Description("Téléphone portable"), Category("Client\\Contact")] TelCodePays,
            [Description("Date <Event1>"), Category("Client\\Evènements")] Event1,
            [Description("Date <Event2>"), Category("Client\\Evènements")] Event2,
            [Description("Type de compte"), Category("Compte")] TypeCompte,
            [Description("Type de client"), Category("Compte")] NoTypeCompte,
            [Description("Magasin affecté"), Category("Compte")] MagasinAffecte,
            [Description("Type d'adresse"), Category("Adresse")] NoTypeAdr,
            [Description("Adresse"), Category("Adresse")] Adresse,
            [Description("Code postal"), Category("Adresse")] CodePostal,
            [Description("Ville"), Category("Adresse")] Ville,
            [Description("Pays"), Category("Adresse")] Pays,
            [Description("N° carte"), Category("Carte")] NoCarte,
            [Description("Code carte"), Category("Carte")] CodeCarte,
            [Description("Code barres carte"), Category("Carte")] CodeBarresCarte,
            [Description("Points carte"), Category("Carte")] PointsCarte,
            [Description("Montant du bon"), Category("Bon")] MontantBon,
            [Description("Validité du bon"), Category("Bon")] ValiditeBon,
            [Description("Code barres bon"), Category("Bon")] CodeBarresBon,
        }

        public static class TypeChamp
        {
            /// <summary>
            /// Column formatting for an export field: identifiers and codes get `Custom`, and any
            /// field not listed (name, mail, address parts, `Zero`) falls back to `Text`.
            /// </summary>
            public static ColumnCasing Return(ChampExport Champ)
            {
                switch (Champ)
                {
                    case ChampExport.MontantBon: return ColumnCasing.Monetaire;
                    case ChampExport.PointsCarte: return ColumnCasing.Integer;
                    case ChampExport.Event1: case ChampExport.Event2: case ChampExport.ValiditeBon: return ColumnCasing.Date;
                    case ChampExport.CodeAdherent: case ChampExport.CodeCarte: case ChampExport.NoMembre: case ChampExport.NoCarte:
                    case ChampExport.NomPrenom: case ChampExport.TelCodePays: case ChampExport.NoTypeAdr: case ChampExport.NoTypeCompte:
                    case ChampExport.TypeCompte: case ChampExport.MagasinAffecte: case ChampExport.CodeBarresBon: case ChampExport.CodeBarresCarte:
                        return ColumnCasing.Custom;
                    default: return ColumnCasing.Text;
                }
            }
        }

        // Colonnes lues sur mailingmembre cm, membre m, familleclient fc, adresses a, pays p, carte c, code cod (carte), bon b, code cb (bon), magasin mag.
        public static class ChampSQL
        {
            /// <summary>
            /// SQL expression read for an export field, using the aliases listed above. `NomPrenom`
            /// yields two columns, and `CodeCarte` and `CodeBarresCarte` read the same column.
            /// </summary>
            public static string Return(ChampExport Champ)
            {
                switch (Champ)
                {
                    case ChampExport.CodeAdherent: return "m.code_adherent";
                    case ChampExport.NoMembre: return "m.no_membre";
                    case ChampExport.NomPrenom: return "m.nom, m.prenom";
                    case ChampExport.Nom: return "m.nom";
                    case ChampExport.Prenom: return "m.prenom";
                    case ChampExport.Mail: return "m.mail";
                    // Prefers `tel2` over `tel1`, each checked by `getValidTelForSms` against the
                    // address country, and yields an empty string when neither is valid.
                    case ChampExport.TelCodePays: return "coalesce(getValidTelForSms(m.tel2, p.no_pays), getValidTelForSms(m.tel1, p.no_pays), '')";
                    case ChampExport.Event1: return "m.date_evt1";
                    case ChampExport.Event2: return "m.date_evt2";
                    case ChampExport.TypeCompte: return "fc.type_compte";
                    case ChampExport.NoTypeCompte: return "fc.type_client";
                    case ChampExport.MagasinAffecte: return "mag.nom";
                    case ChampExport.NoTypeAdr: return "a.type_adr";
                    case ChampExport.Adresse: return "a.adresse";
                    case ChampExport.CodePostal: return "a.code_postal";
                    case ChampExport.Ville: return "a.ville";
                    case ChampExport.Pays: return "p.libelle";
                    case ChampExport.NoCarte: return "c.no_carte";
                    case ChampExport.CodeCarte: return "cod.code";
                    case ChampExport.CodeBarresCarte: return "cod.code";
                    case ChampExport.PointsCarte: return "c.n_point";
                    case ChampExport.MontantBon: return "b.montant";
                    case ChampExport.ValiditeBon: return "b.date_validite";
                    case ChampExport.CodeBarresBon: return "cb.code";
                    // `Zero` and any unmapped value read an empty SQL literal, so the column still
                    // exists.
                    default: return "''";
                }
            }
        }

        // Table dont dépend un champ ("Carte", "Bon") : ses colonnes sont recalculées avant chaque lecture ; null sinon.
        public static class ActionChamp
        {
            /// <summary>
            /// Decided only by the field's `[Category]` attribute, so `Client\Contact` style paths
            /// return null.
            /// </summary>
            public static string Return(ChampExport Champ)
            {
                string cat = EnumDescription.ReturnCategory(Champ);
                return cat == "Carte" || cat == "Bon" ? cat : null;
            }
        }

        /// <summary>
        /// One step of the client selection: `Include` adds the matching clients, otherwise they
        /// are removed, and `XmlFilter` is what `GetMailingWhere` replays.
        /// </summary>
        public class MailingFilter
        {
            public bool Include;
            public string XmlFilter = "";
            public string Libelle = "";

            /// <summary>
            /// Stores the filter's XML and builds a readable label from its non-empty criteria.
            /// </summary>
            public void Modification(FilterComponent Filtre, IParamsValues UserParams)
            {
                XmlFilter = Filtre.XMLFilter;
                // Example: an excluding filter on key Ville with Paris included and Lyon excluded
                // gives the label "- Ville Paris,!Lyon"; several keys are separated by " ; ".
                Libelle = (Include ? "+ " : "- ") + string.Join(" ; ", Filtre.RAWFilter.Where(f => !f.Value.Datas.IsEmpty)
                    .Select(f => f.Key + " " + string.Join(",", f.Value.Datas.Select(d => (d.Value == Filters.Extractor.Filter.FilterMode.Exclude ? "!" : "") + d.Key))));
            }

            public override string ToString() => Libelle;
        }

        /// <summary>
        /// Voucher settings of the campaign, used by `CalculBons` and checked by `ListCheckData`.
        /// </summary>
        public class InfoBon
        {
            public bool GenerationBon;
            public TypeDeBon Type;
            public long? NoMonnaies;
            public decimal Montant;
            /// <summary>
            /// Defaults select sales over the last year up to today. `DateValid` at
            /// `DateTime.MaxValue` means no expiry date.
            /// </summary>
            public DateTime DateDebut = DateTime.Today.AddYears(-1);
            public DateTime DateFin = DateTime.Today;
            public DateTime DateValid = DateTime.MaxValue;
            public int NJour;
            public string ArrondiXML = "";

            /// <summary>
            /// A positive `NJour` wins over `DateValid`. Otherwise only a date equal to
            /// `MaxValue`'s date means unlimited. Example: `NJour` = 0 and `DateValid` = 15 June
            /// gives `DATE_FIXE`.
            /// </summary>
            public TypeDeDateDeValidite GetTypeDateGenerate()
            {
                if (NJour > 0)
                    return TypeDeDateDeValidite.NOMBRE_DE_JOURS;
                return DateValid.Date >= DateTime.MaxValue.Date ? TypeDeDateDeValidite.SANS_LIMITE : TypeDeDateDeValidite.DATE_FIXE;
            }

            // Montant du bon d'un client dont les ventes entre DateDebut et DateFin font Ventes.
            public decimal Calcul(decimal Ventes)
            {
                // `FIXE` and `POURCENTAGE_100` both return the fixed `Montant`; only `POURCENTAGE`
                // depends on sales.
                if (Type != TypeDeBon.POURCENTAGE)
                    return Montant;
                TemplateObjet.ParamsControl.TypeParametre.Arrondi a = SerializableXml<TemplateObjet.ParamsControl.TypeParametre.Arrondi>.LoadFromXML(ArrondiXML);
                // Example: sales of 250 at `Montant` 10 give 25.00. The rounding rule from
                // `ArrondiXML` is then applied only when it loads to a non-null object.
                decimal v = Math.Round(Ventes * Montant / 100, 2);
                return a == null ? v : a.Applique(v);
            }
        }

        /// <summary>
        /// Campaign settings serialized whole into `mailing.params`; every field here survives save
        /// and reload.
        /// </summary>
        public class MailingParams : SerializableXml<MailingParams>
        {
            public bool AllClient;
            public bool ExludeClient = true;
            public List<MailingFilter> Filters = new List<MailingFilter>();
            public InfoBon Bons = new InfoBon();
            public string SmsMessage = "";
            public TypeEnvoi[] Methods = new TypeEnvoi[0];
            public string Condition = ""; // condition SQL sur membre m ajoutée aux filtres (date du jour d'une campagne SMS auto)

            // Reprend les choix de campagne d'autres paramètres (clients, filtres, bons, texte, méthodes).
            public void Copie(MailingParams Source)
            {
                // The list and voucher objects are assigned by reference, so both parameter sets
                // share them afterwards. `Condition` is not copied.
                AllClient = Source.AllClient;
                ExludeClient = Source.ExludeClient;
                Filters = Source.Filters;
                Bons = Source.Bons;
                SmsMessage = Source.SmsMessage;
                Methods = Source.Methods;
            }
        }

        /// <summary>
        /// One labelled figure in the campaign statistics returned by `GetInfoMailing`.
        /// </summary>
        public class InfoMailing
        {
            public string Libelle;
            public decimal Valeur;

            public InfoMailing(string Libelle, decimal Valeur)
            {
                this.Libelle = Libelle;
                this.Valeur = Valeur;
            }
        }

        // Ventes d'un jour dans une monnaie : des clients du mailing (Qte, Ca...) et de tous les clients (TQte, TCa...).
        public class InfoMailingJour
        {
            public DateTime DateVte;
            public long No_Monnaies;
            public string Symbole = "";
            public long Qte, TQte;
            public decimal Ca, MontantSolde, Marge, TCa, TMontantSolde, TMarge;

            /// <summary>
            /// A shallow clone is enough: every field is a value type or an immutable string.
            /// </summary>
            internal InfoMailingJour Copie() => (InfoMailingJour)MemberwiseClone();
        }

        /// <summary>
        /// Single table reference shared by all instances; `NewClass` builds the object's only
        /// table from it.
        /// </summary>
        private static readonly TRefTable _RefMailing = new TRefTable("mailing");
        /// <summary>
        /// Working campaign settings, edited in memory until `Sauvegarde` serializes them.
        /// </summary>
        private MailingParams _Params = new MailingParams();
        /// <summary>
        /// Client condition matching the stored `mailingmembre` rows, set on load and after each
        /// rebuild. A null value (new campaign) differs from any condition, so the first save
        /// always builds the member list.
        /// </summary>
        private string _WhereSauve;
        private List<InfoMailingJour> _Jours = new List<InfoMailingJour>();
        /// <summary>
        /// Statistics cache for `GetInfoMailing`, cleared whenever the member list is rebuilt.
        /// </summary>
        private List<InfoMailing> _Infos;
        private SendSMS _SendSMS;

        /// <summary>
        /// The campaign maps to exactly one table, `mailing`.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            return new[] { new TClassTable(Parent, _RefMailing, ContexteCMetier) };
        }

        /// <summary>
        /// The `mailing` row; every getter and setter below reads or writes its columns.
        /// </summary>
        private TClassTable Ent => GetPrincipalMagicField();

        /// <summary>
        /// Throws when no row matches the number. Unreadable or empty parameters fall back to a
        /// default `MailingParams`.
        /// </summary>
        public static MetierMailing LoadMailing(ContexteMetier ctx, long NoMailing)
        {
            MetierMailing m = new MetierMailing();
            if (!m.Load(ctx, new ChampWhere("mailing", "no_mailing = " + NoMailing)))
                throw new LoadResources.LException("Mailing {0} introuvable", NoMailing);
            m._Params = MailingParams.LoadFromXML(Convert.ToString(m.Ent["params"])) ?? new MailingParams();
            // Recorded so that a later save does not rewrite `mailingmembre` when the filters are
            // unchanged.
            m._WhereSauve = m.GetMailingWhere(ctx);
            return m;
        }

        public string GetMailingLibelle() => Convert.ToString(Ent["libelle"]) ?? "";
        public void SetMailingLibelle(string Libelle) => Ent["libelle"] = Libelle;
        public long? GetMailingNoMailing() => Ent["no_mailing"] == null ? (long?)null : Convert.ToInt64(Ent["no_mailing"]);
        /// <summary>
        /// An unsaved expedition date reads as today. `Sauvegarde` stores today in that case, so
        /// the stats window starts there too.
        /// </summary>
        public DateTime GetMailingDateExp() => Ent["date_exp"] == null ? DateTime.Today : Convert.ToDateTime(Ent["date_exp"]);
        public void SetMailingDateExp(DateTime Date) => Ent["date_exp"] = Date.Date;
        public DateTime? GetMailingDateClo() => Ent["date_clo"] == null ? (DateTime?)null : Convert.ToDateTime(Ent["date_clo"]);

        public MailingParams GetMailingParams() => _Params;
        public List<MailingFilter> GetMailingFilters() => _Params.Filters;

        /// <summary>
        /// The new filter is appended, so it applies after all existing ones in `GetMailingWhere`.
        /// </summary>
        public void AddFilters(bool Add, FilterComponent Filtre, IParamsValues UserParams)
        {
            MailingFilter f = new MailingFilter { Include = Add };
            f.Modification(Filtre, UserParams);
            _Params.Filters.Add(f);
        }

        public void RemoveFilters(MailingFilter Filtre) => _Params.Filters.Remove(Filtre);

        // Condition sur membre m des clients de la campagne : tous ou aucun, puis chaque filtre ajoute ou retire des clients dans l'ordre.
        public string GetMailingWhere(ContexteMetier ctx)
        {
            // Filters are folded left to right. Example: `AllClient` false with filters +A then -B
            // gives ((FALSE OR A) AND NOT B); the order of the list therefore changes the result.
            // Quarantined members are then dropped, `Condition` is added, and with `ExludeClient`
            // members with a refusing diffusion link are excluded.
            string where = _Params.AllClient ? "TRUE" : "FALSE";
            foreach (MailingFilter f in _Params.Filters)
            {
                UserFilterComponent ft = ctx.CreateFilter();
                ft.FilterQuery(ClientsFrom);
                ft.XMLFilter = f.XmlFilter;
                string sql = ft.SQLFilter;
                string cond = "m.no_membre IN (SELECT m.no_membre " + ClientsFrom + (sql == "" ? "" : "WHERE " + sql) + ")";
                where = f.Include ? "(" + where + " OR " + cond + ")" : "(" + where + " AND NOT " + cond + ")";
            }
            where = "m.quarantaine = 0 AND " + where;
            if (!string.IsNullOrEmpty(_Params.Condition))
                where += " AND " + _Params.Condition;
            // Removes clients attached to any diffusion list flagged as a refusal.
            if (_Params.ExludeClient)
                where += " AND NOT EXISTS (SELECT 1 FROM clidiffusionlien x JOIN clidiffusion y USING(no_clidiffusion) WHERE x.no_membre = m.no_membre AND y.refus)";
            return where;
        }

        /// <summary>
        /// Returns the codes of `EnumErrorDeCheckData` as integers, in check order; an empty list
        /// means valid.
        /// </summary>
        public override List<int> ListCheckData(ContexteMetier ctx)
        {
            List<int> res = new List<int>();
            if (GetMailingLibelle().Trim() == "")
                res.Add((int)EnumErrorDeCheckData.MAILING_LIBELLE);
            if (_Params.Methods == null || _Params.Methods.Length == 0)
                res.Add((int)EnumErrorDeCheckData.MAILING_METHODES);
            InfoBon b = _Params.Bons;
            // A currency is required only for percentage vouchers, whose amount depends on sales.
            if (b != null && b.GenerationBon && b.Type == TypeDeBon.POURCENTAGE && b.NoMonnaies == null)
                res.Add((int)EnumErrorDeCheckData.MAILING_BON_PARAM_MONNAIE);
            // Non-fixed types must stay in (0, 100]: `Montant` 150 with `POURCENTAGE_100` is
            // rejected, while a `FIXE` voucher only needs a positive amount.
            if (b != null && b.GenerationBon && (b.Montant <= 0 || (b.Type != TypeDeBon.FIXE && b.Montant > 100)))
                res.Add((int)EnumErrorDeCheckData.MAILING_BON_PARAM_MONTANT);
            // The label must be unique among non-quarantined campaigns, ignoring case and
            // surrounding spaces; a saved campaign excludes its own row from the count.
            if (GetMailingLibelle().Trim() != "" && ctx != null && Convert.ToInt64(SQLDirectReaderScalar(ctx, "SELECT COUNT(*) FROM mailing WHERE quarantaine = 0 AND lower(libelle) = lower("
                + "'" + GetMailingLibelle().Trim().AddSlash() + "'" + ")" + (GetMailingNoMailing() == null ? "" : " AND no_mailing <> " + GetMailingNoMailing()))) > 0)
                res.Add((int)EnumErrorDeCheckData.MAILING_LIBELLE_EXISTE);
            return res;
        }

        // Chaque erreur passe par le gestionnaire, qui peut la laisser passer (ForceValidation) : vrai s'il n'en reste aucune.
        public bool CheckData(ContexteMetier ctx, EventHandler<CheckDataEventArgs> Erreur)
        {
            int reste = 0;
            foreach (int e in ListCheckData(ctx))
            {
                CheckDataEventArgs a = new CheckDataEventArgs { Erreur = e };
                Erreur?.Invoke(this, a);
                reste += a.ForceValidation ? 0 : 1;
            }
            return reste == 0;
        }

        /// <summary>
        /// Adapts the interface's typed event to the integer-based `CheckData`, copying the
        /// handler's `ForceValidation` back so forced errors are not counted.
        /// </summary>
        bool IMetierFiltreMailing.CheckData(ContexteMetier ctx, EventHandler<CheckDataMailingEventArgs> Erreur)
        {
            return CheckData(ctx, (s, e) =>
            {
                CheckDataMailingEventArgs a = new CheckDataMailingEventArgs { Erreur = (EnumErrorDeCheckData)e.Erreur };
                Erreur?.Invoke(s, a);
                e.ForceValidation = a.ForceValidation;
            });
        }

        /// <summary>
        /// Returns column 0 of the last row read, or null when the query returns nothing;
        /// `Convert.ToInt64` then turns null into 0.
        /// </summary>
        private static object SQLDirectReaderScalar(ContexteMetier ctx, string Sql)
        {
            object v = null;
            ctx.SQLReader(Sql, r => { v = r.DataReader.GetValue(0); });
            return v;
        }

        // Écrit la campagne ; si ses clients ont changé, remplace ses lignes mailingmembre par les clients filtrés.
        public new void Sauvegarde(ContexteMetier ctx, bool Controle)
        {
            // The parameters go into the row before the base save so that the XML is written with
            // it.
            Ent["params"] = _Params.ToXml();
            Ent["maj"] = 1; // à jour (OpMaj.One des listes)
            if (Ent["date_exp"] == null)
                SetMailingDateExp(DateTime.Today);
            // `AddInstructionsSuite` compares the current condition with `_WhereSauve` and
            // regenerates `mailingmembre` only when they differ.
            base.Sauvegarde(ctx, Controle);
        }

        /// <summary>
        /// Adds the member rebuild to the save instructions. It is skipped entirely when the
        /// filters produce the same condition as the stored members.
        /// </summary>
        protected override void AddInstructionsSuite(ContexteMetier ctx, Instructions Liste)
        {
            string where = GetMailingWhere(ctx);
            if (where == _WhereSauve)
                return;
            // A new campaign has no member rows yet; an existing one drops all its rows, including
            // any voucher links on them.
            if (!IsCreation())
                Liste.Add(new InstructionDeleteWithCondition("mailingmembre", "no_mailing = " + GetMailingNoMailing()));
            // One insert per distinct member; the magic field of the `mailing` row links each
            // member to a campaign that may still be being created.
            ctx.SQLReader("SELECT DISTINCT m.no_membre " + ClientsFrom + "WHERE " + where, r =>
                Liste.Add(new InstructionInsert("mailingmembre", new Field[] { new MagicField("no_mailingmembre"), Ent.GetMagicField(),
                    new Field("no_membre", r.DataReader.GetInt64(0)) })));
            // Updating these after queuing means statistics are recomputed from the new member
            // list.
            _WhereSauve = where;
            _Infos = null;
        }

        // Crée un bon (code type Bon et ligne bon) pour chaque client de la campagne qui n'en a pas, lié par mailingmembre.no_bon.
        public void CalculBons(ContexteMetier ctx)
        {
            // Nothing happens for unsaved campaigns or when vouchers are off.
            InfoBon b = _Params.Bons;
            if (b == null || !b.GenerationBon || GetMailingNoMailing() == null)
                return;
            Instructions liste = new Instructions();
            // Example: `NJour` = 30 with an expedition on 1 March gives vouchers valid to 31
            // March; unlimited vouchers store a null validity.
            DateTime? validite = b.GetTypeDateGenerate() == TypeDeDateDeValidite.SANS_LIMITE ? (DateTime?)null
                : b.GetTypeDateGenerate() == TypeDeDateDeValidite.DATE_FIXE ? b.DateValid.Date : GetMailingDateExp().AddDays(b.NJour);
            // Per member without a voucher yet, sums sale line totals between `DateDebut` and
            // `DateFin`, limited to shops of the chosen currency when one is set. Already-served
            // members are skipped, so the method can be run again.
            ctx.SQLReader("SELECT cm.no_mailingmembre, cm.no_membre, (SELECT COALESCE(SUM(lv.total), 0) FROM ligvte lv JOIN entvte ev USING(no_entvte) "
                + "JOIN magasin mg ON mg.no_magasin = ev.no_magasin "
                + "WHERE lv.no_membre = cm.no_membre AND lv.quarantaine = 0 AND ev.date_vte BETWEEN '" + StringSQL.FormatSQLDate(b.DateDebut) + "' AND '"
                + StringSQL.FormatSQLDate(b.DateFin) + "'" + (b.NoMonnaies == null ? "" : " AND mg.no_monnaies = " + b.NoMonnaies.Value)
                + ") FROM mailingmembre cm WHERE cm.no_bon IS NULL AND cm.no_mailing = " + GetMailingNoMailing(), r =>
            {
                long no = r.DataReader.GetInt64(1);
                MagicField code = new MagicField("no_code"), bon = new MagicField("no_bon");
                // Code body: "29", the member number's last five digits and the campaign number's
                // last five digits. Example: member 1234567 and campaign 42 give 293456700042
                // before `CalculEan`.
                liste.Add(new InstructionInsert("code", new Field[] { code, new Field("type", (int)TTypeDeCode.Bon),
                    new Field("code", TemplateObjet.API.Ean13.CalculEan("29" + (no % 100000).ToString("00000") + (GetMailingNoMailing().Value % 100000).ToString("00000"))) }));
                // The voucher points to the new code through its magic ID, and its amount comes
                // from `InfoBon.Calcul` on the member's sales.
                liste.Add(new InstructionInsert("bon", new Field[] { bon, new MagicField("no_code", "", code.MagicID), new Field("no_membre", no),
                    new Field("montant", b.Calcul(r.DataReader.GetDecimal(2))), validite == null ? new Field("date_validite", "%nil%") : new Field("date_validite", validite.Value) }));
                // la ligne est remplacée : un numéro magique n'est repris que dans une création
                liste.Add(new InstructionDelete("mailingmembre", Convert.ToString(r.DataReader.GetInt64(0))));
                // The replacement row keeps the member and campaign and links the new voucher
                // through its magic ID.
                liste.Add(new InstructionInsert("mailingmembre", new Field[] { new MagicField("no_mailingmembre"), new Field("no_mailing", GetMailingNoMailing().Value),
                    new Field("no_membre", no), new MagicField("no_bon", "", bon.MagicID) }));
            });
            // All vouchers of one run go to the replicator as one batch, and only if at least one
            // member needed one.
            if (liste.Count > 0)
                ctx.SendToReplicateur(liste, RepPriorities);
        }

        /// <summary>
        /// Calls the base save directly, so the parameters XML and `maj` are not rewritten and
        /// `Controle` is false.
        /// </summary>
        public void Clouture(ContexteMetier ctx, DateTime Date)
        {
            Ent["date_clo"] = Date.Date;
            base.Sauvegarde(ctx, false);
        }

        // Chiffres de la campagne : clients, joignables, bons ; une fois sauvegardée, ventes de ses clients de l'expédition à Fin (par jour dans GetInfoMailingJour).
        public List<InfoMailing> GetInfoMailing(ContexteMetier ctx, bool Refresh) => GetInfoMailing(ctx, Refresh, null);

        /// <summary>
        /// A given `Fin` always recomputes, and the result also replaces the cache.
        /// </summary>
        public List<InfoMailing> GetInfoMailing(ContexteMetier ctx, bool Refresh, DateTime? Fin = null)
        {
            if (_Infos != null && !Refresh && Fin == null)
                return _Infos;
            List<InfoMailing> res = new List<InfoMailing>();
            // Until the campaign is saved with its current filters, the clients are evaluated live
            // from the condition rather than from `mailingmembre`.
            string clients = GetMailingNoMailing() == null || GetMailingWhere(ctx) != _WhereSauve
                ? "SELECT DISTINCT m.no_membre " + ClientsFrom + "WHERE " + GetMailingWhere(ctx)
                : "SELECT no_membre FROM mailingmembre WHERE no_mailing = " + GetMailingNoMailing();
            // Counts all clients, those with a non-empty e-mail (NULLIF turns '' into null), and
            // those with a valid mobile number, using the same rule as the SMS send.
            ctx.SQLReader("SELECT COUNT(*), COUNT(NULLIF(m.mail, '')), COUNT(COALESCE(getValidTelForSms(m.tel2, ad.no_pays), getValidTelForSms(m.tel1, ad.no_pays))) "
                + "FROM membre m LEFT JOIN familleclient fc USING(no_familleclient) LEFT JOIN adresses ad ON ad.no_adresses = fc.no_adresses WHERE m.no_membre IN (" + clients + ")", r =>
            {
                res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Clients"), r.DataReader.GetInt64(0)));
                res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Clients avec e-mail"), r.DataReader.GetInt64(1)));
                res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Clients avec portable"), r.DataReader.GetInt64(2)));
            });
            // Reset on each call, so an unsaved campaign leaves the per-day list empty.
            _Jours = new List<InfoMailingJour>();
            if (GetMailingNoMailing() != null)
            {
                // Used vouchers are those with a return date; the amount is the sum of all issued
                // vouchers.
                ctx.SQLReader("SELECT COUNT(b.no_bon), COUNT(b.date_retour), COALESCE(SUM(b.montant), 0) FROM mailingmembre cm JOIN bon b ON b.no_bon = cm.no_bon WHERE cm.no_mailing = " + GetMailingNoMailing(), r =>
                {
                    res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Bons émis"), r.DataReader.GetInt64(0)));
                    res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Bons utilisés"), r.DataReader.GetInt64(1)));
                    res.Add(new InfoMailing(LoadResources.LoadPack.Translate("Montant des bons"), r.DataReader.GetDecimal(2)));
                });
                // The sales window ends at `Fin`, else at the closing date, else today.
                DateTime fin = Fin ?? GetMailingDateClo() ?? DateTime.Today;
                string m = "lv.no_membre IN (SELECT no_membre FROM mailingmembre WHERE no_mailing = " + GetMailingNoMailing() + ")";
                // One row per sale date and currency. Each sum is computed once restricted to
                // campaign members and once for all clients. Discounted sales are lines with `pvs`
                // < `pv`, and the margin is the net line price (`pvt` / `taxe1`) minus `pamp`
                // times quantity.
                ctx.SQLReader("SELECT ev.date_vte, COALESCE(mg.no_monnaies, 0), COALESCE(mo.symbole, mg.t_symbole, ''), "
                    + "SUM(CASE WHEN " + m + " THEN d.qt_vte ELSE 0 END), SUM(CASE WHEN " + m + " THEN d.pvt ELSE 0 END), "
                    + "SUM(CASE WHEN " + m + " AND d.pvs < d.pv THEN d.pvt ELSE 0 END), SUM(CASE WHEN " + m + " THEN d.pvt / d.taxe1 - d.pamp * d.qt_vte ELSE 0 END), "
                    + "SUM(d.qt_vte), SUM(d.pvt), SUM(CASE WHEN d.pvs < d.pv THEN d.pvt ELSE 0 END), SUM(d.pvt / d.taxe1 - d.pamp * d.qt_vte) "
                    + "FROM detvte d JOIN ligvte lv ON lv.no_ligvte = d.no_ligvte JOIN entvte ev ON ev.no_entvte = lv.no_entvte JOIN magasin mg ON mg.no_magasin = ev.no_magasin "
                    + "LEFT JOIN monnaies mo ON mo.no_monnaies = mg.no_monnaies WHERE d.quarantaine = 0 AND lv.quarantaine = 0 AND ev.date_vte BETWEEN '"
                    + StringSQL.FormatSQLDate(GetMailingDateExp()) + "' AND '" + StringSQL.FormatSQLDate(fin) + "' GROUP BY 1, 2, 3 ORDER BY 1, 2", r =>
                {
                    System.Data.IDataReader d = r.DataReader;
                    _Jours.Add(new InfoMailingJour { DateVte = d.GetDateTime(0), No_Monnaies = d.GetInt64(1), Symbole = d.GetString(2), Qte = Convert.ToInt64(d.GetValue(3)),
                        Ca = d.GetDecimal(4), MontantSolde = d.GetDecimal(5), Marge = d.GetDecimal(6), TQte = Convert.ToInt64(d.GetValue(7)), TCa = d.GetDecimal(8),
                        TMontantSolde = d.GetDecimal(9), TMarge = d.GetDecimal(10) });
                });
                // Adds the members' turnover over every day and currency row read above.
                res.Add(new InfoMailing(LoadResources.LoadPack.Translate("C.A des clients du mailing"), _Jours.Sum(j => j.Ca)));
            }
            return _Infos = res;
        }

        // Copie des ventes par jour lues par le dernier GetInfoMailing (l'appelant peut les cumuler sans toucher au cache).
        public List<InfoMailingJour> GetInfoMailingJour()
        {
            // The caller gets independent copies, so it can change them without altering `_Jours`.
            return _Jours.Select(j => j.Copie()).ToList();
        }

        // Points (SMS de 160 caractères, 153 par partie au-delà) que coûte le texte pour un destinataire.
        public static int PointParSMS(string Texte)
        {
            int n = (Texte ?? "").Length;
            // Example: 160 characters cost 1 point, 161 cost (161+152)/153 = 2, 306 still cost 2,
            // and 307 cost 3, which is the ceiling of n/153 beyond one SMS.
            return n <= 160 ? 1 : (n + 152) / 153;
        }

        /// <summary>
        /// Sending needs stored `mailingmembre` rows, which only exist once the campaign has a
        /// number.
        /// </summary>
        public bool SupportEnvoie => GetMailingNoMailing() != null;

        public SendSMS SendSMS => _SendSMS;

        /// <summary>
        /// The sender is created once and reused on later calls.
        /// </summary>
        public void InitSMS(ContexteMetier ctx)
        {
            if (_SendSMS == null)
                _SendSMS = new SendSMS(ctx);
        }

        // Crée le travail d'envoi du texte (balises #Champ# remplacées) aux portables valides des clients de la campagne.
        public SendSMS.Travail SetEnvoiPublicPostage(ContexteMetier ctx, string Texte, bool EnvoiAuto)
        {
            // Recipients come from the stored `mailingmembre` rows, so unsaved filter changes are
            // not reflected.
            InitSMS(ctx);
            System.Text.StringBuilder dest = new System.Text.StringBuilder();
            ctx.SQLReader("SELECT t.tel, m.nom, m.prenom, b.montant, b.date_validite FROM mailingmembre cm JOIN membre m ON m.no_membre = cm.no_membre "
                + "LEFT JOIN familleclient fc ON fc.no_familleclient = m.no_familleclient LEFT JOIN adresses ad ON ad.no_adresses = fc.no_adresses "
                + "LEFT JOIN bon b ON b.no_bon = cm.no_bon, LATERAL (SELECT COALESCE(getValidTelForSms(m.tel2, ad.no_pays), getValidTelForSms(m.tel1, ad.no_pays)) AS tel) t "
                + "WHERE t.tel IS NOT NULL AND cm.no_mailing = " + GetMailingNoMailing(), r =>
            {
                System.Data.IDataReader d = r.DataReader;
                // Voucher amounts use two decimals with a dot whatever the culture, while validity
                // dates use the current culture's short date. Members without a voucher get empty
                // text for those tags.
                string t = Texte.Replace("#Nom#", d.GetString(1)).Replace("#Prenom#", d.GetString(2))
                    .Replace("#MontantBon#", d.IsDBNull(3) ? "" : d.GetDecimal(3).ToString("0.00", CultureInfo.InvariantCulture))
                    .Replace("#ValiditeBon#", d.IsDBNull(4) ? "" : d.GetDateTime(4).ToString("d"));
                // Each recipient is one line "phone;text". Line breaks and semicolons in the text
                // are replaced so they cannot split the line or the field.
                dest.Append(d.GetString(0)).Append(';').Append(t.Replace("\r", "").Replace("\n", " ").Replace(";", ",")).Append('\n');
            });
            // The job gets the raw template text, with placeholders, alongside the per-recipient
            // lines.
            SendSMS.Travail travail = _SendSMS.SetEnvoiPublicPostage(ctx, GetMailingLibelle(), Texte, dest, EnvoiAuto);
            travail.Nb_Membre = dest.ToString().Count(c => c == '\n'); // un destinataire par ligne, pour la confirmation
            return travail;
        }

        void IMetierFiltreMailing.Sauvegarde(ContexteMetier ctx, bool Controle) => Sauvegarde(ctx, Controle);
    }
}
