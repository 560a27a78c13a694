/*
 * A confirmation dialog for an SMS mailing job. Built with the job and the SMS sender, it shows
 * the planned premium-point cost and the recipient count. The cancel and send buttons each check
 * the user's rights and require the job to still be awaiting setup or validation. They then run
 * the matching sender call on a progress task and close the form when that task completes. Sending
 * also requires the user to retype the exact planned cost, and that cost must not exceed the
 * available credit.
 */
using System;

using System.Windows.Forms;

using AvForm;


namespace Mailing
{
	/// <summary>
	/// Confirmation d'envoi d'un mailing SMS.
	/// </summary>
	public partial class DemandeEnvoie : VForm
	{
		
		#region Constructeur
		
		/// <summary>
		/// Set only by the second constructor; both action handlers read it and _SendSMS.
		/// </summary>
		norroZo.Utilitaire.SendSMS.Travail _Travail = null;
		norroZo.Utilitaire.SendSMS _SendSMS = null;
		
		/// <summary>
		/// Designer constructor, chained by the other one so the controls exist before vLabel1 is
		/// filled.
		/// </summary>
		public DemandeEnvoie()
		{
			InitializeComponent();
		}
		public DemandeEnvoie(norroZo.Utilitaire.SendSMS.Travail Travail, norroZo.Utilitaire.SendSMS SendSMS) :this()
		{
			_Travail = Travail;
			// A negative Nb_Membre shows "X" instead of a count, so -1 gives "pour X client(s)".
			vLabel1.Text = LoadResources.LoadPack.StringFormat("Ce mailing SMS vous coûtera {0} point(s) SMS prémium(s) pour {1} client(s)\nValider pour confirmer l'envoi\nFermer pour mettre le travail en attente\nAnnuler pour annuler définitivement le travail", Travail.credit_sms_prevu, Travail.Nb_Membre < 0 ? "X" : Travail.Nb_Membre.ToString());
			_SendSMS = SendSMS;
		}
		#endregion
		#region Control
		private void vButtonTemplate3_Click(object sender, EventArgs e)
		{
			// Rights are checked before status, so a user without the right sees only the rights
			// message.
			if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(IOLicence.CSTRights.Mailing_Annuler_Envoi) )
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Vous n'avez pas le droit d'annuler un publipostage"), LoadResources.LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Any status other than the two waiting states refuses cancellation.
			if (_Travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.AttenteParametrage && _Travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.AttenteValidation)
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Impossible d'annuler l'opération en cours"), LoadResources.LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Button2 (No) is the default, so pressing Enter does not cancel the job.
			if (MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Voulez-vous réellement annuler ce travail?"), LoadResources.LoadPack.Translate("Attention"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				DesignProgress.Traitment bw = new DesignProgress.Traitment();
				bw.TraitmentProc += delegate(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats) {
					
					// The context is built from the running progress task, Source, inside the
					// background procedure.
					LienSGBDM.ContexteFrontEnd ctx = new LienSGBDM.ContexteFrontEnd(Source);
					_SendSMS.SetAnnulerEnvoi(ctx, _Travail.id_travail);
					
				};
				// Closes the form once the task ends; Error is not inspected here.
				bw.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled) {
					
					this.Close();
					
				};
				bw.BeginExecute(FindForm());
				
				
			}
		}

		private void vButtonTemplate2_Click(object sender, EventArgs e)
		{
			if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(IOLicence.CSTRights.ENVOIE_SMS) )
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Vous n'avez pas le droit de poster des SMS/MessageMobile."), LoadResources.LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// Compared as text after trimming the input: a cost of 12 accepts " 12 " but rejects
			// "012".
			if (_Travail.credit_sms_prevu.ToString() != vTextBox1.Text.Trim())
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Le nombre de points SMS prémiums saisi ne correspond pas à l'envoi"), LoadResources.LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			if (_Travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.AttenteParametrage && _Travail.statut != norroZo.Utilitaire.SendSMS.StatutTravail.AttenteValidation)
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Opération impossible : Envoi déjà effectué"), LoadResources.LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// A credit equal to the planned cost is enough to send.
			if (_Travail.credit_sms_prevu > this.achatDeSMS1.Credit)
			{
				MessageBox.Show(FindForm(), LoadResources.LoadPack.Translate("Envoi impossible.\nVous n'avez pas assez de crédit."), LoadResources.LoadPack.Translate("Stop"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
				
			DesignProgress.Traitment bw = new DesignProgress.Traitment();
			bw.TraitmentProc += delegate(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats) {
				
				LienSGBDM.ContexteFrontEnd ctx = new LienSGBDM.ContexteFrontEnd(Source);
				_SendSMS.SetPlanifierEnvoi(ctx, _Travail.id_travail);
				
			};
			// Same close-on-completion as the cancel path.
			bw.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled) {
				
				this.Close();
				
			};
			bw.BeginExecute(FindForm());
			
			
			
		}
		/// <summary>
		/// Closes with no call to the sender, so the job's status is not changed here.
		/// </summary>
		private void vButtonTemplate1_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
