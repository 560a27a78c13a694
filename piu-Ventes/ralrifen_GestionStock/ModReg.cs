using System;
using evroBex;
using ralrifen_Clients;
using RepMetier;

namespace ralrifen_GestionStock
{
    // Règlement d'un ticket (une ligne modreg) et ce qu'il engage : bon repris, carte prépayée, cadeau de fidélité.
    public class ModReg
    {
        readonly MetierDebit _Debit;
        public readonly TClassTable _ModReg;
        public readonly string Type_Reg;
        public readonly ComportementReglement TypeReglement;
        public MetierCarteClient.InfoCadeaux InfoCadeaux;
        /// <summary>
        /// A payment counts as valid until it is set otherwise.
        /// </summary>
        public bool TagValide = true;
        public bool Desactivation;
        public MetierCPCarte MetierCPCarte;
        // Bon lié : repris en paiement (montant positif) ou émis au client (montant négatif).
        internal MetierBon _Bon;

        public ModReg(MetierDebit Debit, TClassTable Ligne, string Type_Reg, ComportementReglement TypeReglement)
        {
            _Debit = Debit;
            _ModReg = Ligne;
            this.Type_Reg = Type_Reg;
            this.TypeReglement = TypeReglement;
        }

        /// <summary>
        /// A null rg reads as 0.
        /// </summary>
        public decimal Rg { get { return _ModReg["rg"] == null ? 0m : Convert.ToDecimal(_ModReg["rg"]); } set { _ModReg["rg"] = value; } }
        public string TransacId { get { return (string)_ModReg["transacid"]; } set { _ModReg["transacid"] = value; } }

        public MetierBon GetMetierRetourBon()
        {
            // An amount of 0 counts as a bon taken back, not one issued.
            return Rg >= 0 ? _Bon : null;
        }

        public bool IsBonRetour => GetMetierRetourBon() != null;

        public MetierBon GetMetierEmissionBon()
        {
            return Rg < 0 ? _Bon : null;
        }

        /// <summary>
        /// Both steps are needed: the row is deleted and the debit no longer lists this payment.
        /// </summary>
        public void Remove()
        {
            _ModReg.Delete();
            _Debit._ModRegs.Remove(this);
        }
    }

    // Bon (avoir, bon d'achat, chèque cadeau) identifié par son code barres.
    public class MetierBon
    {
        public long No;
        public string Code;
        public decimal Montant;
        public long? NoMembre;
        public DateTime? DateValidite;

        public long? GetBonNoMembre()
        {
            return NoMembre;
        }

        public string GetBonCode()
        {
            return Code;
        }
    }
}
