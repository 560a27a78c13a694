/*
 * Shows the premium SMS balance in a label, keeps it current and opens a purchase web page from
 * the button. On load it reads the balance once through a background procedure, and the 30000 ms
 * timer set up in InitializeComponent reads it again on every tick. Both paths share one SendSMS
 * helper, created on first use, and both write the same label text and the Credit field once the
 * read finishes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DesignProgress;
using TemplateObjet;
using ZalvarenControl;
using LoadResources;

namespace Mailing
{
    /// <summary> Réprésente un controle affichant le crédit SMS prémium et permettant d'en acheter</summary>
    public partial class AchatDeSMS : UserControl
    {
        /// <summary>
        /// Last balance read from the server; it stays 0 until a read completes, and a failed timer
        /// read leaves the previous value.
        /// </summary>
        public int Credit = 0;
        
        /// <summary>
        /// Shared by the load and timer paths. Whichever runs first creates it, and the timer only
        /// creates it when it is still null.
        /// </summary>
        norroZo.Utilitaire.SendSMS _SendSMS;

        /// <summary>Initialise une nouvelle instance de la classe <see cref="AchatDeSMS"/></summary>
        public AchatDeSMS()
        {
            InitializeComponent();
        }

        private void AchatDeSMS_Load(object sender, EventArgs e)
        {
            // In design mode no server call is made, so the label stays empty and Credit stays 0.
            if(!Parametre.Params.DesignMode)
            {
                // Local captured by both lambdas: TraitmentProc writes it in the background and
                // TraitmentComplete reads it afterwards.
                int credit = 0;
                DesignProgress.Traitment traitment = new DesignProgress.Traitment();
                traitment.TraitmentProc += (Source, Stats) =>
                    {
                        LienSGBDM.ContexteFrontEnd c = new LienSGBDM.ContexteFrontEnd(Source);
                        _SendSMS = new norroZo.Utilitaire.SendSMS(c);
                        credit = _SendSMS.GetSoldeSMS(c);
                    };
                traitment.TraitmentComplete += (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                    {
                        // Picks the French singular or plural: 0 or 1 gives "point", 2 or more
                        // gives "points".
                        if (credit > 1)
                            vLabelCredit.Text = LoadPack.StringFormat("Crédit SMS prémium : {0} points", credit);
                        else
                            vLabelCredit.Text = LoadPack.StringFormat("Crédit SMS prémium : {0} point", credit);

                       // Error is not examined here, so a failed read still reaches this handler
                       // with credit at 0 and shows "0 point".
                       Credit = credit;
                    };
                traitment.BeginExecute(this.FindForm());
            }

        }

        private void vTimer1_Tick(object sender, EventArgs e)
        {
            // Skips the tick when the control has no form or is disabled, so no server call is
            // made for a hidden or inactive control.
            if(!Parametre.Params.DesignMode && this.FindForm() != null && this.Enabled)
            {
                int credit = 0;
                // Action runs the first lambda for the server work, the second on success and the
                // third on an exception; the error lambda returns true.
                LienSGBDM.SGBDM.Action(this.FindForm(),(LienSGBDM.ContexteFrontEnd c) =>
                {
                    if(_SendSMS == null)
                    {
                        _SendSMS = new norroZo.Utilitaire.SendSMS(c);
                    }
                    credit = _SendSMS.GetSoldeSMS(c);
                }, (DesignProgress.Traitment t) =>
                {
                    if (credit > 1)
                        vLabelCredit.Text = LoadPack.StringFormat("Crédit SMS prémium : {0} points", credit);
                    else
                        vLabelCredit.Text = LoadPack.StringFormat("Crédit SMS prémium : {0} point", credit);
                    Credit = credit;
                }, (DesignProgress.Traitment t, Exception ee) =>
                {
                    // On failure the label keeps this message until a later tick succeeds, and
                    // Credit keeps its earlier value.
                    vLabelCredit.Text = LoadPack.Translate("Erreur de communication avec le serveur");
                    return true;
                }, "");
            }
        }

        private void vAcheterSMS_Click(object sender, EventArgs e)
        {
            // Opens the page in the system's default handler for the address.
            System.Diagnostics.Process.Start("https://www.boutique.example/shop/consommables/20-41-packsms-ovh.html");
        }
    }
}
