/*
 * Manages SMS usage and send jobs in a two-tab window. On load, a background Traitment builds the
 * shared _SendSMS service, and its completion loads data for the selected tab. Every later load,
 * cancel or send runs the same way: a background Traitment calls _SendSMS, and its completion
 * handler updates the controls. The job list reloads after a date change, a refresh click, a
 * finished cancel, a closed send dialog, or a timer tick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Browse;
using DesignProgress;
using Listes;
using LoadResources;
using LienSGBDM;
using ZalvarenControl;
using norroZo;
using RenviNex;
using IOLicence;

namespace Mailing
{
    public partial class InformationSMS : AvForm.VForm
    {
        /// <summary>
        /// Created on a background Traitment during Load; every data method below dereferences it,
        /// so they can only run after that first Traitment has run.
        /// </summary>
        private norroZo.Utilitaire.SendSMS _SendSMS;
        public InformationSMS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the usage month one month back, although the name says plus.
        /// </summary>
        private void vPlusMois_Click(object sender, EventArgs e)
        {
            avDate.Date = avDate.Date.AddMonths(-1);
        }

        /// <summary>
        /// Moves the usage month one month forward.
        /// </summary>
        private void vMoinsMois_Click(object sender, EventArgs e)
        {
            avDate.Date = avDate.Date.AddMonths(1);
        }

        private void avDate_DataChanged(object sender, EventArgs e)
        {
            ChangementDeDate();
        }

        /// <summary>
        /// Completion of the Load Traitment; Error is not inspected, so the first tab refresh runs
        /// whether or not _SendSMS was built.
        /// </summary>
        void ChargementTermine(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {            
            ChangeIndexTab();
        }

        /// <summary>
        /// FindForm() is passed to BeginExecute as the owner window of the background work.
        /// </summary>
        private void InformationSMS_Load(object sender, EventArgs e)
        {
            Traitment TP = new Traitment();
            TP.TraitmentProc += delegate (Traitment Source, TemplateObjet.ProgressStats Stats)
            {
                ContexteFrontEnd contextCall = new ContexteFrontEnd(Source);
                _SendSMS = new norroZo.Utilitaire.SendSMS(contextCall);
            };
            TP.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(ChargementTermine);
            TP.BeginExecute(FindForm());
        }



        private void vTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangeIndexTab();
        }

        /// <summary>
        /// The designer adds vTabPage2 to the tab control before vTabPage1, so index 0 is the job
        /// list (avDate1) and index 1 is the usage statement (avDate).
        /// </summary>
        private void ChangeIndexTab()
        {
            if (vTabControl1.SelectedIndex == 1)
            {
                ChangementDeDate();
            }
            else if (vTabControl1.SelectedIndex == 0)
            {
                ChangementDeDateTravail();
            }
        }

        private void ChangementDeDate()
        {
            // html is captured by both delegates: the background proc fills it, and the completion
            // handler pushes it into the browser.
            string html = "";
            // The date is read here, before the work starts, so the background proc never touches
            // the control.
            DateTime date = avDate.Date;
            Traitment TP = new Traitment();
            TP.TraitmentProc += delegate (Traitment Source, TemplateObjet.ProgressStats Stats)
            {
                ContexteFrontEnd contextCall = new ContexteFrontEnd(Source);
                html = _SendSMS.GetReleveUtilisation(contextCall, date); 
            };
            TP.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                vWebBrowser1.DocumentText = html;
            };
            TP.BeginExecute(FindForm());
        }

        private void ChangementDeDateTravail()
        {
            DateTime datedeb = avDate1.Date;
            // Moves back to day 1 of the chosen month; for day 17, AddDays(1 - 17) subtracts 16
            // days.
            datedeb = datedeb.AddDays(1 - avDate1.Date.Day);
            DateTime datefin = datedeb;
            // One month after day 1, minus one day, gives the last day of the month, for example
            // day 30 in a 30-day month.
            datefin = datefin.AddMonths(1).AddDays(-1);
            // Starts as an empty list, so if the background call throws before assigning it, the
            // completion handler shows an empty list.
            List<norroZo.Utilitaire.SendSMS.Travail> historiques = new List<norroZo.Utilitaire.SendSMS.Travail>();
            Traitment TP = new Traitment();
            TP.TraitmentProc += delegate (Traitment Source, TemplateObjet.ProgressStats Stats)
            {
                ContexteFrontEnd contextCall = new ContexteFrontEnd(Source);
                historiques = _SendSMS.GetObtenirHistorique(contextCall, datedeb, datefin); 
            };
            TP.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                browseEnvoi1.Liste = historiques;
                browseEnvoi1.GeneListe();
            };
            TP.BeginExecute(FindForm());            
        }

        private void avDate1_DataChanged(object sender, EventArgs e)
        {
            ChangementDeDateTravail();
        }

        private void vButton1_Click(object sender, EventArgs e)
        {
            ChangementDeDateTravail();
        }

        void AnnulationTerminee(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            ChangementDeDateTravail();
        }

        private void vButton2_Click(object sender, EventArgs e)
        {
            // Both cancelling and sending require the Desabo right.
            if (!SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.Desabo))
            {
                MessageBox.Show(FindForm(), LoadPack.Translate("Vous n'avez pas le droit d'annuler un publipostage"), LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (browseEnvoi1.SelectValide())
            {
                norroZo.Utilitaire.SendSMS.Travail travail = browseEnvoi1.ChampDeReference as norroZo.Utilitaire.SendSMS.Travail;
                // Only jobs that are waiting or in progress can be cancelled.
                if (travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.En_attente && travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.En_cours)
                {
                    MessageBox.Show(FindForm(), LoadPack.Translate("Impossible d'annuler l'opération en cours"), LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The default button is No (Button2), so pressing Enter does not cancel the job.
                if (MessageBox.Show(FindForm(), LoadPack.Translate("Voulez-vous réellement annuler ce travail?"), LoadPack.Translate("Attention"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    Traitment TP = new Traitment();
                    TP.TraitmentProc += delegate (Traitment Source, TemplateObjet.ProgressStats Stats)
                    {
                        ContexteFrontEnd contextCall = new ContexteFrontEnd(Source);
                        _SendSMS.SetAnnulerEnvoi(contextCall, travail.id_travail); 
                    };
                    // The list is reloaded once the cancel call completes, so the new status is
                    // shown.
                    TP.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(AnnulationTerminee);
                    TP.BeginExecute(FindForm());
                }
            }
        }

        private void vButton3_Click(object sender, EventArgs e)
        {
            if (!SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.Desabo))
            {
                MessageBox.Show(FindForm(), LoadPack.Translate("Vous n'avez pas le droit de poster des SMS/MessageMobile."), LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (browseEnvoi1.SelectValide())
            {
                norroZo.Utilitaire.SendSMS.Travail travail = browseEnvoi1.ChampDeReference as norroZo.Utilitaire.SendSMS.Travail;
                // As with cancelling, only waiting or in-progress jobs can be sent.
                if (travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.En_attente && travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.En_cours)
                {
                    MessageBox.Show(FindForm(), LoadPack.Translate("Opération impossible : Envoi déjà effectué"), LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The dialog gets the same _SendSMS instance this form uses; the list is reloaded
                // when the parent is reactivated after the dialog.
                DemandeEnvoie demande = new DemandeEnvoie(travail, _SendSMS);
                demande.ApresParentReactive += delegate (object sender2, EventArgs e2)
                {
                    ChangementDeDateTravail();
                };
                demande.ShowOwned(FindForm());
            }
        }

        private void vButtonTemplate1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void vButton4_Click(object sender, EventArgs e)
        {
            if (browseEnvoi1.SelectValide())
            {
                norroZo.Utilitaire.SendSMS.Travail travail = browseEnvoi1.ChampDeReference as norroZo.Utilitaire.SendSMS.Travail;
                // The reverse of the send and cancel checks: the error list is shown only for jobs
                // that are neither waiting nor in progress.
                if (travail.statut == norroZo.Utilitaire.SendSMS.StatutTravail.En_attente || travail.statut == norroZo.Utilitaire.SendSMS.StatutTravail.En_cours)
                {
                    MessageBox.Show(FindForm(), LoadPack.Translate("Opération impossible : l'envoi n'est pas fait"), LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ListeDesErreur listeDesErreur = new ListeDesErreur(travail.id_travail);
                listeDesErreur.ShowOwned(FindForm());
            }
        }

        /// <summary>
        /// Runs every 30 seconds (Interval 30000). vButton1 sits on the job-list page and is not
        /// Visible while another tab is selected, so the list refreshes only while that page is
        /// shown and this form is the active one.
        /// </summary>
        private void vTimer1_Tick(object sender, EventArgs e)
        {
            if (vButton1.Visible && FindForm() == Form.ActiveForm)
            {
                ChangementDeDateTravail();
            }            
        }
    }
}
