/*
 * Second block of a mailing. It shows one tab per kind of send method chosen in the header (export
 * formats, SMS) and a statistics list on the left. On each reassignment, each tab is shown or
 * hidden from the mailing's methods and its editor is loaded. The statistics are computed in a
 * background `Traitment` and handed to `browseStat1` once it completes. When SMS is among the
 * methods, closing the form or removing the panel starts a background save of the mailing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ZalvarenControl;
using Listes;
using ralrifen_GestionStock.Metier.Client;
using AvForm;
using AvControl;
using TemplateRecord.Block;
using RepClient.Metiers;
using DesignProgress;

namespace Mailing
{
	/// <summary>
	/// Description résumée de BlockMailing.
	/// </summary>
	public class BlockMailing : VBlockSaisie, IBlockSaisie<MetierMailing>
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set after the first reassignment so the close and panel-removal handlers are subscribed
		/// only once, even though reassignment can run many times.
		/// </summary>
		private bool _Close;
		private VTabControl vTabControlMethods;
		private VTabPage vTabPageSMS;
		private VTabPage vTabPageExport;
		private SaisieSMS saisieSMS1;
		private SaisieExport saisieExport1;
		private BrowseStat browseStat1;

		public BlockMailing()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			this.EvReAffectation += delegate(object sender, EventArgs e)
			{
				MetierMailing.MailingParams mailingParams = Metier.GetMailingParams();
				if (IsExport(mailingParams))
				{
					saisieExport1._MetierMailing = Metier;
					vTabPageExport.Show(this.vTabControlMethods);
					saisieExport1.SaisieExport_Load();
				}
				else
					vTabPageExport.Hide(this.vTabControlMethods);

				if (mailingParams.Methods.Contains(MetierMailing.TypeEnvoi.PaierieSMS))
				{
					saisieSMS1.MetierFiltreMailing = Metier; vTabPageSMS.Show(this.vTabControlMethods); saisieSMS1.SaisieSMS_Load();
				}
				else
					vTabPageSMS.Hide(this.vTabControlMethods);


				Traitment test = new Traitment();
				List<MetierMailing.InfoMailing> list = new List<MetierMailing.InfoMailing>();
				// `list` is captured by both delegates: the worker fills it, and the completion
				// handler passes it to the browse and builds the grid.
				test.TraitmentProc += delegate(Traitment Source, TemplateObjet.ProgressStats Stats)
				{
					LienSGBDM.ContexteFrontEnd context = new LienSGBDM.ContexteFrontEnd(Source);
					list = Metier.GetInfoMailing(context, false, null);
				};
				test.TraitmentComplete += delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					browseStat1.Liste = list;
					browseStat1.GeneListeNonThread();
				};
				test.BeginExecute(FindForm());

				saisieExport1.browse1.Text = LoadResources.LoadPack.StringFormat("Liste des clients du mailing : {0}", Metier.GetMailingLibelle());
				if (!_Close)
				{
					this.FindForm().FormClosed += delegate(object s, FormClosedEventArgs e1) { ForceSauve(); };
					this.EvRemouvePanel += delegate(object s, EventArgs e1) { ForceSauve(); };
					_Close = true;
				}
			};
			this.EvMetierInit += delegate(object sender, EventArgData e)
			{
				// Unlike reassignment, this only assigns or clears the mailing on the two editors;
				// it shows no tabs and loads nothing.
				MetierMailing.MailingParams mailingParams = Metier.GetMailingParams();
				if (IsExport(mailingParams))
					saisieExport1._MetierMailing = Metier;
				else
					saisieExport1._MetierMailing = null;
				if (mailingParams.Methods.Contains(MetierMailing.TypeEnvoi.PaierieSMS))
					saisieSMS1.MetierFiltreMailing = Metier;
				else
					saisieSMS1.MetierFiltreMailing = null;
			};
			EvBoutonAction += delegate(object sender, EventArgBoutonAction e)
			{
				// `~default(BoutonAction)` is the bitwise complement of zero, so every bit of the
				// value is set.
				e.BoutonAction = ~default(BoutonAction);
			};
		}

		private bool IsExport(MetierMailing.MailingParams args)
		{
			// True as soon as any one of the five file-type methods is selected. A mailing with
			// only SMS returns false.
			return args.Methods.Contains(MetierMailing.TypeEnvoi.Export8e7) ||
				args.Methods.Contains(MetierMailing.TypeEnvoi.DuplicataTxt) ||
				args.Methods.Contains(MetierMailing.TypeEnvoi.Excel) ||
				args.Methods.Contains(MetierMailing.TypeEnvoi.CSV) ||
				args.Methods.Contains(MetierMailing.TypeEnvoi.CSV2);
		}

		private void ForceSauve()
		{
			// The save is skipped entirely for non-SMS mailings and when the block is no longer on
			// a form.
			if (Metier.GetMailingParams().Methods.Contains(MetierMailing.TypeEnvoi.PaierieSMS))
			{
				if (FindForm() != null)
				{
					Traitment progressSauve = new Traitment();
					progressSauve.TraitmentProc += delegate(Traitment Source, TemplateObjet.ProgressStats Stats)
					{
						LienSGBDM.ContexteFrontEnd contexte = new LienSGBDM.ContexteFrontEnd(Source);
						try
						{
							// Any exception from the save is caught and ignored here, so it never
							// reaches the completion step.
							Metier.Sauvegarde(contexte, false);
						}
						catch { }
					};
					// Owned by the main window rather than this block's form, since this can run
					// while that form is closing.
					progressSauve.BeginExecute(AvForm.WindowsManager.Manager.MainWindow);
				}
			}
		}

		#region AvAbstractBlocAvecPopupSansEnTeteDefilHoriz Membres

		public MetierMailing Metier
		{
			get { return (MetierMailing)_GetMetier.Metier; }
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Forms

		private void InitializeComponent()
		{
			this.vTabControlMethods = new ZalvarenControl.VTabControl();
			this.vTabPageSMS = new ZalvarenControl.VTabPage();
			this.vTabPageExport = new ZalvarenControl.VTabPage();
			this.saisieSMS1 = new SaisieSMS();
			this.saisieExport1 = new SaisieExport();
			this.browseStat1 = new BrowseStat();
			this.vTabControlMethods.SuspendLayout();
			this.vTabPageSMS.SuspendLayout();
			this.vTabPageExport.SuspendLayout();
			this.SuspendLayout();
			// 
			// vTabControlMethods
			// 
			this.vTabControlMethods.Controls.Add(this.vTabPageSMS);
			this.vTabControlMethods.Controls.Add(this.vTabPageExport);
			this.vTabControlMethods.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vTabControlMethods.Location = new System.Drawing.Point(305, 0);
			this.vTabControlMethods.Name = "vTabControlMethods";
			this.vTabControlMethods.SelectedIndex = 0;
			this.vTabControlMethods.Size = new System.Drawing.Size(494, 511);
			this.vTabControlMethods.TabIndex = 1;
			// 
			// vTabPageSMS
			// 
			this.vTabPageSMS.Controls.Add(this.saisieSMS1);
			this.vTabPageSMS.Location = new System.Drawing.Point(4, 22);
			this.vTabPageSMS.Name = "vTabPageSMS";
			this.vTabPageSMS.Size = new System.Drawing.Size(486, 485);
			this.vTabPageSMS.TabIndex = 0;
			this.vTabPageSMS.Text = "SMS";
			// 
			// vTabPageExport
			// 
			this.vTabPageExport.Controls.Add(this.saisieExport1);
			this.vTabPageExport.Location = new System.Drawing.Point(4, 22);
			this.vTabPageExport.Name = "vTabPageExport";
			this.vTabPageExport.Size = new System.Drawing.Size(486, 485);
			this.vTabPageExport.TabIndex = 1;
			this.vTabPageExport.Text = "Export";
			// 
			// saisieSMS1
			// 
			this.saisieSMS1.BackColor = System.Drawing.SystemColors.Control;
			this.saisieSMS1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.saisieSMS1.Location = new System.Drawing.Point(0, 0);
			this.saisieSMS1.Name = "saisieSMS1";
			this.saisieSMS1.Size = new System.Drawing.Size(486, 485);
			this.saisieSMS1.TabIndex = 0;
			// 
			// saisieExport1
			// 
			this.saisieExport1.BackColor = System.Drawing.SystemColors.Control;
			this.saisieExport1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.saisieExport1.Location = new System.Drawing.Point(0, 0);
			this.saisieExport1.Name = "saisieExport1";
			this.saisieExport1.Size = new System.Drawing.Size(486, 485);
			this.saisieExport1.TabIndex = 0;
			// 
			// browseStat1
			// 
			this.browseStat1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
			this.browseStat1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.browseStat1.BClone = null;
			this.browseStat1.BCreer = null;
			this.browseStat1.BModifier = null;
			this.browseStat1.BSelect = null;
			this.browseStat1.BSupprimer = null;
			this.browseStat1.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.browseStat1.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.browseStat1.ColorGrille = System.Drawing.Color.LightGray;
			this.browseStat1.ColorPreSelectFond = System.Drawing.Color.FromArgb(233, 242, 250);
			this.browseStat1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.browseStat1.ColorSelectFond = System.Drawing.Color.FromArgb(189, 219, 248);
			this.browseStat1.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.browseStat1.Dock = System.Windows.Forms.DockStyle.Left;
			this.browseStat1.FenetrePop = false;
			this.browseStat1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.browseStat1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.browseStat1.Location = new System.Drawing.Point(0, 0);
			this.browseStat1.Metro = false;
			this.browseStat1.Name = "browseStat1";
			this.browseStat1.SelectNiveauTree = 0;
			this.browseStat1.Size = new System.Drawing.Size(305, 511);
			this.browseStat1.TabIndex = 0;
			this.browseStat1.TailleHeader = 20;
			this.browseStat1.Tailleligne = 18;
			this.browseStat1.TailleSupHeader = 20;
			this.browseStat1.Text = "browseStat1";
			this.browseStat1.TreeColumn = null;
			this.browseStat1.TypeFormSaisie = "";
			// 
			// BlockMailing
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.vTabControlMethods);
			this.Controls.Add(this.browseStat1);
			this.Name = "BlockMailing";
			this.Size = new System.Drawing.Size(799, 511);
			this.vTabControlMethods.ResumeLayout(false);
			this.vTabPageSMS.ResumeLayout(false);
			this.vTabPageExport.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
