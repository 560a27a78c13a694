using System;
using evroBex;
using ralrifen_Clients;
using RenviNex;
using RepMetier;

namespace ralrifen_GestionStock
{
    // Ligne de vente d'un ticket (une ligne detvte) ; l'état hors base (cadeau, retour Freepry, carte prépayée) est gardé
    // dans la ligne sous des noms non écrits.
    public class DetVte
    {
        readonly MetierDebit _Debit;
        public readonly TClassTable _DetVte;

        public DetVte(MetierDebit Debit, TClassTable DetVte)
        {
            _Debit = Debit;
            _DetVte = DetVte;
        }

        /// <summary>
        /// A missing field reads as 0.
        /// </summary>
        decimal _Dec(string Champ) => _DetVte[Champ] == null ? 0m : Convert.ToDecimal(_DetVte[Champ]);

        public string Code => (string)_DetVte["code"];
        public int QT_Vte { get { return Convert.ToInt32(_DetVte["qt_vte"] ?? 0); } set { _DetVte["qt_vte"] = value; } }
        public StatutVte Statut { get { return (StatutVte)Convert.ToInt32(_DetVte["statut"] ?? 0); } set { _DetVte["statut"] = (int)value; } }
        public bool Defectueux { get { return Equals(_DetVte["defectueux"], true); } set { _DetVte["defectueux"] = value; } }
        public bool VenteEnPoint { get { return Equals(_DetVte["venteenpoint"], true); } set { _DetVte["venteenpoint"] = value; } }
        public int GroupeEdit { get { return Convert.ToInt32(_DetVte["groupe_edit"] ?? 0); } set { _DetVte["groupe_edit"] = value; } }
        /// <summary>
        /// A missing tax factor reads as 1, so an HT price then passes through to PV unchanged.
        /// </summary>
        public decimal Taxe1 { get { return _DetVte["taxe1"] == null ? 1m : _Dec("taxe1"); } set { _DetVte["taxe1"] = value; } }
        // Prix unitaire TTC.
        public decimal PV { get { return _Dec("pv"); } set { _DetVte["pv"] = value; } }
        // Prix unitaire HT (magasins en HT) ; le TTC en découle.
        public decimal PvUHT { get { return _Dec("pvuht"); } set { _DetVte["pvuht"] = value; PV = Math.Round(value * Taxe1, 2); } }
        // Prix unitaire saisi à la caisse.
        public decimal PVUSaisie { get { return PV; } set { PV = value; } }
        // Prix unitaire soldé ou en promotion, 0 sans remise.
        public decimal PVS { get { return _Dec("pvs"); } set { _DetVte["pvs"] = value; } }
        public bool IsSoldeOrPromo => PVS != 0 && (Statut == StatutVte.cSolde || Statut == StatutVte.cPromo);
        // Total de la ligne ; donné, il n'est plus recalculé.
        public decimal PVT { get { return _Dec("pvt"); } set { _DetVte["pvt"] = value; _DetVte["_pvtforce"] = true; } }
        internal bool PVTForce => Equals(_DetVte["_pvtforce"], true);
        public MetierCarteClient.InfoCadeaux InfoCadeaux { get { return (MetierCarteClient.InfoCadeaux)_DetVte["_cadeau"]; } set { _DetVte["_cadeau"] = value; } }
        public RetourFreepry RetourFreepry { get { return (RetourFreepry)_DetVte["_freepry"]; } set { _DetVte["_freepry"] = value; } }
        // Vente sans report en stock (flag 4, sauté par InstMajDetvteMagic).
        public bool VenteFreepry
        {
            get { return (Convert.ToInt32(_DetVte["flag"] ?? 0) & 4) != 0; }
            // Only bit 4 changes; the other flag bits are kept.
            set { _DetVte["flag"] = value ? Convert.ToInt32(_DetVte["flag"] ?? 0) | 4 : Convert.ToInt32(_DetVte["flag"] ?? 0) & ~4; }
        }

        public void SetVendeur(long? NoVendeur)
        {
            _DetVte["no_vendeur"] = NoVendeur;
        }

        // Total calculé : quantité par prix remisé ; nul pour un cadeau ou une vente en points.
        internal void CalculTotal()
        {
            if (PVTForce)
                return;
            // Statut is not checked here: any non-zero PVS is used. Example: 3 × PVS 7.50 = 22.50;
            // with PVS 0, 3 × PV 10.00 = 30.00.
            _DetVte["pvt"] = InfoCadeaux != null || VenteEnPoint ? 0m : Math.Round(QT_Vte * (PVS != 0 ? PVS : PV), 2);
        }

        // Libellé, clés de l'article lu et carte prépayée vendue sous ce code.
        internal void _AffecteLibelleProduit(ContexteMetier ctx, string Libelle = null)
        {
            TClassTable article = _DetVte.GetTable("article"), critmod = _DetVte.GetTable("critmod"), modele = _DetVte.GetTable("modele"), vterfs = _DetVte.GetTable("vterfs");
            // A key is copied only from a table that holds a primary key; the others leave the
            // line's field as it was.
            if (article.IsPrimaryKey)
                _DetVte["no_article"] = article["no_article"];
            if (critmod.IsPrimaryKey)
                _DetVte["no_critmod"] = critmod["no_critmod"];
            if (vterfs.IsPrimaryKey)
                _DetVte["no_sous_famille"] = vterfs["no_sous_famille"];
            // Label order: given text, model label, sub-family label, then empty.
            _DetVte["libelle"] = Libelle ?? (string)modele["libelle"] ?? (string)vterfs["libelle"] ?? "";
            // Each call replaces the stored card with the result read for the current code.
            if (Code != null)
                _DetVte["_cpcarte"] = MetierCPCarte.LoadFromCode(ctx, Code);
            if (GetCPCarte() != null)
                _DetVte["no_cpcarte"] = GetCPCarte().No;
        }

        public MetierCPCarte GetCPCarte()
        {
            return (MetierCPCarte)_DetVte["_cpcarte"];
        }

        // -1 : pas une carte prépayée ; 0 : carte d'un autre magasin ; 1 : carte vendable ici.
        public int IsCPCarte()
        {
            MetierCPCarte cp = GetCPCarte();
            if (cp == null)
                return -1;
            // A card with no store can be sold in any store.
            return cp.NoMagasin == null || cp.NoMagasin == _Debit.MetierJourneeVente.GetEntVteNoMagasin() ? 1 : 0;
        }
    }
}
