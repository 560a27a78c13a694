/*
 * Header entry block for a mailing: the campaign name box, the shipping date picker and the
 * checklist of send methods are bound to the `MetierMailing` behind `_GetMetier`, and a client
 * selection control sits below them. The constructor wires every flow. When the business object is
 * set, it is handed to `selectClient1`. On reassignment, the controls are reloaded from it. Each
 * control edit writes straight back to it. Saving persists the mailing and then records its
 * number. Validation turns the business object's error codes into hotspots on the matching
 * controls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ZalvarenControl;
using ralrifen_GestionStock.Metier.Client;
using AvForm;
using AvControl;
using TemplateRecord.Block;
using RepClient.Metiers;

namespace Mailing
{
	/// <summary>
	/// Description résumée de BlockEntMailing.
	/// </summary>
	public class BlockEntMailing : VBlockSaisie, IBlockSaisie<MetierMailing>
	{
		private System.ComponentModel.IContainer components;
		private ZalvarenControl.Block.VChoixBouton vChoixBoutonInfoMailing;
		private VLabel vLabelNomMailing;
		private VTextBox vTextBoxNomCampagne;
		private VLabel vLabel1;
		private ControlListSansOrdre controlListTypeEnvoi;
		private ZalvarenControl.Block.VChoixBouton vChoixBouton1;
		private VPanel vPanel2;
		private AvDate avDateexp;
		private VLabel vLabel2;
		private SelectClient selectClient1;

		/// <summary>
		/// Constructeur de l'Entête de saisie du Mailling
		/// </summary>
		public BlockEntMailing()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			// The checklist items are the values of `TypeEnvoi` themselves, which is why the
			// `CheckChanged` handler can cast the raw values back to that enum.
			this.controlListTypeEnvoi.SetDatas(Enum.GetValues(typeof(MetierMailing.TypeEnvoi)));
			this.EvMetierInit += delegate(object sender, EventArgData e) { selectClient1.SetMailingParams(Metier); };
			this.EvReAffectation += delegate(object sender, EventArgs e)
			{
				vTextBoxNomCampagne.Text = Metier.GetMailingLibelle();
				controlListTypeEnvoi.RawValue = Metier.GetMailingParams().Methods;
				avDateexp.Date = Metier.GetMailingDateExp();
				// This runs after the methods are loaded, so the client filters start from the
				// mailing's current send methods.
				selectClient1.InitFilters(true);
			};

			EvBoutonAction += delegate(object sender, EventArgBoutonAction e)
			{
				e.BoutonAction = BoutonAction.Edition;
			};

			this.controlListTypeEnvoi.CheckChanged += delegate
			{
				// Rebuilds the whole `Methods` array from the checked items; for example, checking
				// two boxes stores a two-element array. The client filter list is then refreshed
				// to match.
				Metier.GetMailingParams().Methods = (from MetierMailing.TypeEnvoi _i in controlListTypeEnvoi.RawValue select _i).ToArray();
				selectClient1._RefreshListeFiltres(true);
			};
		}

		#region AvAbstractBlocAvecPopup Membres

		public override bool ActionEnregistrement(TemplateObjet.ProgressTraitment ProgressTraitment, object[] Options)
		{
			Metier.Sauvegarde(new LienSGBDM.ContexteFrontEnd(ProgressTraitment), true);
			// The mailing number is read back after the save, and `SetNo` is skipped when it is
			// null or 0.
			long? no = Metier.GetMailingNoMailing();
			if (no != 0 && no != null)
				_GetMetier.SetNo((long)no);
			return true;
		}

		public MetierMailing Metier
		{
			get { return (MetierMailing)_GetMetier.Metier; }
		}

		/// <summary>
		/// Contrôle d'une ligne de saisie puis du bloc
		/// </summary>
		/// <returns></returns>
		public override bool CheckData()
		{
			return Metier.CheckData(new LienSGBDM.ContexteFrontEnd(new TemplateObjet.ProgressTraitment()), 
				delegate (object sender, RepMetier.CMetier.CheckDataEventArgs e)
			{
				// Codes 1 and 5 point at the name box with different messages, and code 2 points
				// at the methods list. Any other code sets `ForceValidation` instead of showing a
				// hotspot.
				switch (e.Erreur)
				{
					case (1):
						new VCtrlHotSpot(vTextBoxNomCampagne, 150994945); break;
					case (2):
						new VCtrlHotSpot(controlListTypeEnvoi, 150994945); break;
					case (5):
						new VCtrlHotSpot(vTextBoxNomCampagne, 150995058); break;//Attention le nom de la campagne existe déjà.
					default:
						e.ForceValidation = true;
						break;
				}
			});
		}
		#endregion

		private void vTextBoxNomCampagne_TextChanged(object sender, EventArgs e)
		{
			// Write-through: every text change updates the mailing label at once, so no separate
			// copy step is needed before saving.
			Metier.SetMailingLibelle(vTextBoxNomCampagne.Text);
		}

		private void avDateexp_DataChanged(object sender, EventArgs e)
		{
			Metier.SetMailingDateExp(avDateexp.Date);
		}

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
			this.vChoixBoutonInfoMailing = new ZalvarenControl.Block.VChoixBouton();
			this.vLabelNomMailing = new ZalvarenControl.VLabel();
			this.vTextBoxNomCampagne = new ZalvarenControl.VTextBox();
			this.vLabel1 = new ZalvarenControl.VLabel();
			this.controlListTypeEnvoi = new AvControl.ControlListSansOrdre();
			this.vChoixBouton1 = new ZalvarenControl.Block.VChoixBouton();
			this.vPanel2 = new ZalvarenControl.VPanel();
			this.avDateexp = new AvForm.AvDate();
			this.vLabel2 = new ZalvarenControl.VLabel();
			this.selectClient1 = new SelectClient();
			this.vPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// vChoixBoutonInfoMailing
			// 
			this.vChoixBoutonInfoMailing.Dock = System.Windows.Forms.DockStyle.Top;
			this.vChoixBoutonInfoMailing.Font = new System.Drawing.Font("Arial Black", 8.25F);
			this.vChoixBoutonInfoMailing.IconSize = 32;
			this.vChoixBoutonInfoMailing.ImageFromIconPack = null;
			this.vChoixBoutonInfoMailing.Location = new System.Drawing.Point(0, 0);
			this.vChoixBoutonInfoMailing.MinimumSize = new System.Drawing.Size(0, 32);
			this.vChoixBoutonInfoMailing.MultiLineLabel = true;
			this.vChoixBoutonInfoMailing.Name = "vChoixBoutonInfoMailing";
			this.vChoixBoutonInfoMailing.Size = new System.Drawing.Size(810, 38);
			this.vChoixBoutonInfoMailing.TabIndex = 0;
			this.vChoixBoutonInfoMailing.Text = "Informations sur le mailing";
			this.vChoixBoutonInfoMailing.TitreInfo = "Informations sur le mailing";
			this.vChoixBoutonInfoMailing.UseVisualStyleBackColor = true;
			// 
			// vLabelNomMailing
			// 
			this.vLabelNomMailing.AutoSize = true;
			this.vLabelNomMailing.Location = new System.Drawing.Point(3, 6);
			this.vLabelNomMailing.Name = "vLabelNomMailing";
			this.vLabelNomMailing.Size = new System.Drawing.Size(79, 13);
			this.vLabelNomMailing.TabIndex = 1;
			this.vLabelNomMailing.Text = "Nom du mailing";
			// 
			// vTextBoxNomCampagne
			// 
			this.vTextBoxNomCampagne.ForceColor = false;
			this.vTextBoxNomCampagne.Location = new System.Drawing.Point(228, 1);
			this.vTextBoxNomCampagne.Name = "vTextBoxNomCampagne";
			this.vTextBoxNomCampagne.Size = new System.Drawing.Size(270, 20);
			this.vTextBoxNomCampagne.SupportTransparency = false;
			this.vTextBoxNomCampagne.TabIndex = 2;
			this.vTextBoxNomCampagne.TextInterieur = "";
			this.vTextBoxNomCampagne.TextChanged += new System.EventHandler(this.vTextBoxNomCampagne_TextChanged);
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.Location = new System.Drawing.Point(3, 54);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(82, 13);
			this.vLabel1.TabIndex = 3;
			this.vLabel1.Text = "Envoi prévu par";
			// 
			// controlListTypeEnvoi
			// 
			this.controlListTypeEnvoi.BackColor = System.Drawing.SystemColors.Control;
			this.controlListTypeEnvoi.Location = new System.Drawing.Point(228, 54);
			this.controlListTypeEnvoi.MinimumSize = new System.Drawing.Size(0, 104);
			this.controlListTypeEnvoi.Name = "controlListTypeEnvoi";
			this.controlListTypeEnvoi.RawValue = new object[0];
			this.controlListTypeEnvoi.Size = new System.Drawing.Size(270, 129);
			this.controlListTypeEnvoi.TabIndex = 4;
			this.controlListTypeEnvoi.Title = "";
			this.controlListTypeEnvoi.Value = "";
			// 
			// vChoixBouton1
			// 
			this.vChoixBouton1.Dock = System.Windows.Forms.DockStyle.Top;
			this.vChoixBouton1.Font = new System.Drawing.Font("Arial Black", 8.25F);
			this.vChoixBouton1.IconSize = 32;
			this.vChoixBouton1.ImageFromIconPack = null;
			this.vChoixBouton1.Location = new System.Drawing.Point(0, 225);
			this.vChoixBouton1.MultiLineLabel = true;
			this.vChoixBouton1.Name = "vChoixBouton1";
			this.vChoixBouton1.Size = new System.Drawing.Size(810, 38);
			this.vChoixBouton1.TabIndex = 8;
			this.vChoixBouton1.Text = "Sélection des clients";
			this.vChoixBouton1.TitreInfo = "Sélection des clients";
			this.vChoixBouton1.UseVisualStyleBackColor = true;
			// 
			// vPanel2
			// 
			this.vPanel2.Controls.Add(this.controlListTypeEnvoi);
			this.vPanel2.Controls.Add(this.avDateexp);
			this.vPanel2.Controls.Add(this.vLabel2);
			this.vPanel2.Controls.Add(this.vLabelNomMailing);
			this.vPanel2.Controls.Add(this.vTextBoxNomCampagne);
			this.vPanel2.Controls.Add(this.vLabel1);
			this.vPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.vPanel2.Location = new System.Drawing.Point(0, 38);
			this.vPanel2.Name = "vPanel2";
			this.vPanel2.Size = new System.Drawing.Size(810, 187);
			this.vPanel2.TabIndex = 1;
			// 
			// avDateexp
			// 
			this.avDateexp.BackColor = System.Drawing.SystemColors.Control;
			this.avDateexp.DateMin = null;
			this.avDateexp.Location = new System.Drawing.Point(228, 27);
			this.avDateexp.Name = "avDateexp";
			this.avDateexp.Size = new System.Drawing.Size(270, 21);
			this.avDateexp.TabIndex = 6;
			this.avDateexp.DataChanged += new System.EventHandler(this.avDateexp_DataChanged);
			// 
			// vLabel2
			// 
			this.vLabel2.Location = new System.Drawing.Point(3, 27);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(219, 21);
			this.vLabel2.TabIndex = 5;
			this.vLabel2.Text = "Date d'expédition";
			this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// selectClient1
			// 
			this.selectClient1.BackColor = System.Drawing.SystemColors.Control;
			this.selectClient1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.selectClient1.Location = new System.Drawing.Point(0, 263);
			this.selectClient1.Name = "selectClient1";
			this.selectClient1.Size = new System.Drawing.Size(810, 363);
			this.selectClient1.TabIndex = 9;
			// 
			// BlockEntMailing
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.selectClient1);
			this.Controls.Add(this.vChoixBouton1);
			this.Controls.Add(this.vPanel2);
			this.Controls.Add(this.vChoixBoutonInfoMailing);
			this.Name = "BlockEntMailing";
			this.Size = new System.Drawing.Size(810, 626);
			this.vPanel2.ResumeLayout(false);
			this.vPanel2.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
