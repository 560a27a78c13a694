/*
 * A WinForms user control that edits the discount-voucher settings kept in the Bons object of a
 * mailing's parameters. SetMailingParams must supply the business object before RefreshBonUi or
 * CheckData runs, because both read it. RefreshBonUi copies the stored settings into the controls,
 * or seeds defaults and a new object when none exist. The checkbox and radio handlers route
 * through Affichage to keep enablement, the caption and the amount bounds in step. CheckData
 * writes the controls back into that same object and asks the business object to validate it,
 * flagging the fields it reports.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;
using ZalvarenControl.Block;

namespace Mailing
{
	public class GenerationBon : VUserControl
	{
		/// <summary>
		/// Null until SetMailingParams runs, so RefreshBonUi and CheckData throw if called earlier.
		/// </summary>
		private ralrifen_GestionStock.Metier.Client.IMetierFiltreMailing _Metier;

		private System.ComponentModel.IContainer components;
		private VChoixBouton vChoixBoutonBons;
		private VPanel vPanel3;
		private VLabel vLabel2;
		private AvTextBox.AvRechFile avMonnaie;
		private VLabel vLabel4;
		private VLabel vLabel3;
		private VNumericUpDown vMontPour;
		private AvForm.AvDate avDateFin;
		private AvForm.AvDate avDateDeb;
		private VLabel vLabelText;
		private VGroupBox vGroupBox1;
		private VRadioButton vRadioPourcentage;
		private VRadioButton vRadioFixe;
		private AvForm.AvDate avDateValidite;
		private Parametrage.Controls.ControlArrondi controlArrondi1;
		private VChoixBouton vChoixBouton1;
		private VPanel vPanel1;
		private VCheckBox vCheckGBon;
		private VRadioButton vRadioP100;
		private VGroupBox vGroupBox2;
		private VNumericUpDown vNJour;
		private VRadioButton vRadioDateFixe;
		private VRadioButton vRadioNombreJ;
		private VRadioButton vRadioSLimite;

		public GenerationBon()
		{
			InitializeComponent();
		}

		public void SetMailingParams(ralrifen_GestionStock.Metier.Client.IMetierFiltreMailing Metier)
		{
			_Metier = Metier;
		}

		public bool CheckData()
		{
			// InfoBon is a reference type, so the assignments below change the stored object
			// itself. It is null unless RefreshBonUi has created it, and in that case the next
			// line throws.
			ralrifen_GestionStock.Metier.Client.MetierMailing.InfoBon data = _Metier.GetMailingParams().Bons;
			data.ArrondiXML = controlArrondi1.Arrondi.ToXml();

			// Any choice other than fixed or same-percent is saved as percentage of sales.
			if (vRadioFixe.Checked)
				data.Type = ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeBon.FIXE;
			else if (vRadioP100.Checked)
				data.Type = ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeBon.POURCENTAGE_100;
			else
				data.Type = ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeBon.POURCENTAGE;

			data.NoMonnaies = avMonnaie.NextGenChoix;
			data.DateDebut = avDateDeb.Date;
			data.DateFin = avDateFin.Date;
			data.Montant = vMontPour.Value;

			switch (data.GetTypeDateGenerate())
			{
				case ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeDateDeValidite.SANS_LIMITE:
					data.DateValid = DateTime.MaxValue;
					data.NJour = 0;
					break;

				case ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeDateDeValidite.DATE_FIXE:
					break;

				default:
					break;
			}

			// DateTime.MaxValue and 0 mean no limit, and only the field of the chosen mode is
			// filled. For example, "Nombre de jours" with 30 saves DateValid = MaxValue and NJour
			// = 30.
			data.DateValid = DateTime.MaxValue;
			data.NJour = 0;
			if (vRadioDateFixe.Checked)
			{
				data.DateValid = avDateValidite.Date;
			}
			else if (vRadioNombreJ.Checked)
			{
				data.NJour = vNJour.ValueInt;
			}
			data.GenerationBon = vCheckGBon.Checked;

			// The handler runs for each reported error. A currency error flags the currency field
			// and an amount error marks the amount box. Any other error sets ForceValidation.
			return _Metier.CheckData(new LienSGBDM.ContexteFrontEnd(new TemplateObjet.ProgressTraitment(null)), (s, ev) =>
			{
				switch (ev.Erreur)
				{
					case ralrifen_GestionStock.Metier.Client.EnumErrorDeCheckData.MAILING_BON_PARAM_MONNAIE:
							avMonnaie.CheckMustExist(true);
						break;

					case ralrifen_GestionStock.Metier.Client.EnumErrorDeCheckData.MAILING_BON_PARAM_MONTANT:
						new AvForm.VCtrlHotSpot(vMontPour, 150994945);
						break;

					default:
						ev.ForceValidation = true;
						break;
				}
			});
		}

		internal void RefreshBonUi()
		{
			ralrifen_GestionStock.Metier.Client.MetierMailing.InfoBon data = _Metier.GetMailingParams().Bons;

			// With no stored settings, the control shows defaults and attaches a fresh InfoBon,
			// then returns before reading any fields.
			if (data == null)
			{
				vRadioFixe.Checked = true;
				controlArrondi1.Arrondi = TemplateObjet.ParamsControl.TypeParametre.Arrondi.Empty();
				avMonnaie.Choix = Parametre.CurrentUser.Params.LocalComportement.MonnaieDefaut;
				_Metier.GetMailingParams().Bons = new ralrifen_GestionStock.Metier.Client.MetierMailing.InfoBon();
				return;
			}

			if (data.Type == ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeBon.FIXE)
			{
				vRadioFixe.Checked = true;
			}
			else if (data.Type == ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeBon.POURCENTAGE_100)
			{
				vRadioP100.Checked = true;
			}
			else
			{
				vRadioPourcentage.Checked = true;
			}

			// Affichage resets vMontPour to 0 and changes its Maximum, so the stored amount is
			// restored only at the end.
			Affichage();
			try
			{
				// Missing or unreadable XML falls back to an empty rounding setting.
				controlArrondi1.Arrondi = TemplateObjet.SerializableXml<TemplateObjet.ParamsControl.TypeParametre.Arrondi>.LoadFromXML(data.ArrondiXML);
			}
			catch
			{
				controlArrondi1.Arrondi = TemplateObjet.ParamsControl.TypeParametre.Arrondi.Empty();
			}

			if (data.NoMonnaies != null)
			{
				avMonnaie.NextGenChoix = data.NoMonnaies;
			}
			avDateDeb.Date = data.DateDebut;
			avDateFin.Date = data.DateFin;

			//Date de validité
			avDateValidite.Enabled = false;
			// Both validity inputs start disabled, and only the input of the stored mode is
			// re-enabled. "Sans limite" leaves both off.
			vNJour.Enabled = false;
			switch (data.GetTypeDateGenerate())
			{
				case ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeDateDeValidite.SANS_LIMITE:
					vRadioSLimite.Checked = true;
					break;
				
				case ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeDateDeValidite.DATE_FIXE:
					vRadioDateFixe.Checked = true;
					avDateValidite.Date = data.DateValid;
					avDateValidite.Enabled = true;
					break;

				case ralrifen_GestionStock.Metier.Client.MetierMailing.TypeDeDateDeValidite.NOMBRE_DE_JOURS:
					vRadioNombreJ.Checked = true;
					vNJour.Value = data.NJour;
					vNJour.Enabled = true;
					break;
			}
			vCheckGBon.Checked = data.GenerationBon;
			// This must stay last, because checking vCheckGBon fires Affichage, which would zero
			// the amount.
			vMontPour.Value = data.Montant;
		}

		private void vCheckGBon_CheckedChanged(object sender, EventArgs e)
		{
			Affichage();
		}

		private void Affichage()
		{
			// When the box is unchecked, the settings panel and the rounding control are disabled.
			// The percentage-of-sales branch below re-enables rounding anyway.
			vPanel3.Enabled = controlArrondi1.Enabled = vCheckGBon.Checked;

			// Start and end dates are editable only for percentage of sales. The bounds below
			// allow up to 100 with 2 decimals for that mode, whole numbers up to 100 for the same
			// percent, and 2 decimals up to 100000000 for a fixed amount.
			avDateDeb.Enabled = avDateFin.Enabled = vRadioPourcentage.Checked;
			if (vRadioPourcentage.Checked)
			{
				vLabelText.Text = LoadPack.Translate("Pourcentage des ventes");
				vMontPour.DecimalPlaces = 2;
				vMontPour.Maximum = 100;

				controlArrondi1.Enabled = true;
			}
			else if (vRadioP100.Checked)
			{
				vLabelText.Text = LoadPack.Translate("Même % pour tous les bons");
				vMontPour.DecimalPlaces = 0;
				vMontPour.Maximum = 100;

				controlArrondi1.Enabled = false;
			}
			else
			{
				vLabelText.Text = LoadPack.Translate("Montant des bons");
				vMontPour.DecimalPlaces = 2;
				vMontPour.Maximum = 100000000;

				controlArrondi1.Enabled = false;
			}

			vMontPour.Value = 0;
		}

		private void vRadioFixe_CheckedChanged(object sender, EventArgs e)
		{
			Affichage();
		}

		private void vRadioP100_CheckedChanged(object sender, EventArgs e)
		{
			Affichage();
		}

		private void vRadioPourcentage_CheckedChanged(object sender, EventArgs e)
		{
			Affichage();
		}

		/// <summary>
		/// vRadioSLimite has no handler. Selecting it raises unchecked events on the other two
		/// radios, which disable their inputs.
		/// </summary>
		private void vRadioDateFixe_CheckedChanged(object sender, EventArgs e)
		{
			avDateValidite.Enabled = vRadioDateFixe.Checked;
		}

		private void vRadioNombreJ_CheckedChanged(object sender, EventArgs e)
		{
			vNJour.Enabled = vRadioNombreJ.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Controls dock in reverse order of addition, so controlArrondi1, added first with Fill,
		/// takes the space left below the Top-docked controls.
		/// </summary>
		private void InitializeComponent()
		{
			this.vChoixBoutonBons = new VChoixBouton();
			this.vPanel3 = new VPanel();
			this.vGroupBox2 = new VGroupBox();
			this.vNJour = new VNumericUpDown();
			this.vRadioDateFixe = new VRadioButton();
			this.vRadioNombreJ = new VRadioButton();
			this.vRadioSLimite = new VRadioButton();
			this.avDateValidite = new AvForm.AvDate();
			this.vLabel2 = new VLabel();
			this.avMonnaie = new AvTextBox.AvRechFile();
			this.vLabel4 = new VLabel();
			this.vLabel3 = new VLabel();
			this.vMontPour = new VNumericUpDown();
			this.avDateFin = new AvForm.AvDate();
			this.avDateDeb = new AvForm.AvDate();
			this.vLabelText = new VLabel();
			this.vGroupBox1 = new VGroupBox();
			this.vRadioP100 = new VRadioButton();
			this.vRadioPourcentage = new VRadioButton();
			this.vRadioFixe = new VRadioButton();
			this.controlArrondi1 = new Parametrage.Controls.ControlArrondi();
			this.vChoixBouton1 = new VChoixBouton();
			this.vPanel1 = new VPanel();
			this.vCheckGBon = new VCheckBox();
			this.vPanel3.SuspendLayout();
			this.vGroupBox2.SuspendLayout();
			this.vGroupBox1.SuspendLayout();
			this.vPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// vChoixBoutonBons
			// 
			this.vChoixBoutonBons.Dock = DockStyle.Top;
			this.vChoixBoutonBons.Font = new Font("Arial Black", 8.25F);
			this.vChoixBoutonBons.IconSize = 32;
			this.vChoixBoutonBons.ImageFromIconPack = null;
			this.vChoixBoutonBons.Location = new Point(0, 0);
			this.vChoixBoutonBons.MultiLineLabel = true;
			this.vChoixBoutonBons.Name = "vChoixBoutonBons";
			this.vChoixBoutonBons.Size = new Size(810, 38);
			this.vChoixBoutonBons.TabIndex = 5;
			this.vChoixBoutonBons.Text = "Génération de bons";
			this.vChoixBoutonBons.TitreInfo = "Génération de bons";
			this.vChoixBoutonBons.UseVisualStyleBackColor = true;
			// 
			// vPanel3
			// 
			this.vPanel3.Controls.Add(this.vGroupBox2);
			this.vPanel3.Controls.Add(this.vLabel2);
			this.vPanel3.Controls.Add(this.avMonnaie);
			this.vPanel3.Controls.Add(this.vLabel4);
			this.vPanel3.Controls.Add(this.vLabel3);
			this.vPanel3.Controls.Add(this.vMontPour);
			this.vPanel3.Controls.Add(this.avDateFin);
			this.vPanel3.Controls.Add(this.avDateDeb);
			this.vPanel3.Controls.Add(this.vLabelText);
			this.vPanel3.Controls.Add(this.vGroupBox1);
			this.vPanel3.Dock = DockStyle.Top;
			this.vPanel3.Location = new Point(0, 64);
			this.vPanel3.Name = "vPanel3";
			this.vPanel3.Size = new Size(810, 194);
			this.vPanel3.TabIndex = 6;
			// 
			// vGroupBox2
			// 
			this.vGroupBox2.BackColor = SystemColors.Control;
			this.vGroupBox2.Controls.Add(this.vNJour);
			this.vGroupBox2.Controls.Add(this.vRadioDateFixe);
			this.vGroupBox2.Controls.Add(this.vRadioNombreJ);
			this.vGroupBox2.Controls.Add(this.vRadioSLimite);
			this.vGroupBox2.Controls.Add(this.avDateValidite);
			this.vGroupBox2.Location = new Point(3, 102);
			this.vGroupBox2.Name = "vGroupBox2";
			this.vGroupBox2.Size = new Size(253, 90);
			this.vGroupBox2.TabIndex = 24;
			this.vGroupBox2.TabStop = false;
			this.vGroupBox2.Text = "Date de validité";
			// 
			// vNJour
			// 
			this.vNJour.BackColor = SystemColors.Window;
			this.vNJour.ForeColor = SystemColors.WindowText;
			this.vNJour.Location = new Point(143, 65);
			this.vNJour.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
			this.vNJour.Name = "vNJour";
			this.vNJour.Size = new Size(101, 21);
			this.vNJour.TabIndex = 22;
			// 
			// vRadioDateFixe
			// 
			this.vRadioDateFixe.AutoSize = true;
			this.vRadioDateFixe.BackColor = SystemColors.Control;
			this.vRadioDateFixe.Location = new Point(12, 42);
			this.vRadioDateFixe.Name = "vRadioDateFixe";
			this.vRadioDateFixe.Size = new Size(67, 17);
			this.vRadioDateFixe.TabIndex = 2;
			this.vRadioDateFixe.TabStop = true;
			this.vRadioDateFixe.Text = "Date fixe";
			this.vRadioDateFixe.UseVisualStyleBackColor = true;
			this.vRadioDateFixe.CheckedChanged += new EventHandler(this.vRadioDateFixe_CheckedChanged);
			// 
			// vRadioNombreJ
			// 
			this.vRadioNombreJ.AutoSize = true;
			this.vRadioNombreJ.BackColor = SystemColors.Control;
			this.vRadioNombreJ.Location = new Point(12, 67);
			this.vRadioNombreJ.Name = "vRadioNombreJ";
			this.vRadioNombreJ.Size = new Size(102, 17);
			this.vRadioNombreJ.TabIndex = 1;
			this.vRadioNombreJ.TabStop = true;
			this.vRadioNombreJ.Text = "Nombre de jours";
			this.vRadioNombreJ.UseVisualStyleBackColor = true;
			this.vRadioNombreJ.CheckedChanged += new EventHandler(this.vRadioNombreJ_CheckedChanged);
			// 
			// vRadioSLimite
			// 
			this.vRadioSLimite.AutoSize = true;
			this.vRadioSLimite.BackColor = SystemColors.Control;
			this.vRadioSLimite.Location = new Point(12, 19);
			this.vRadioSLimite.Name = "vRadioSLimite";
			this.vRadioSLimite.Size = new Size(75, 17);
			this.vRadioSLimite.TabIndex = 0;
			this.vRadioSLimite.TabStop = true;
			this.vRadioSLimite.Text = "Sans limite";
			this.vRadioSLimite.UseVisualStyleBackColor = true;
			// 
			// avDateValidite
			// 
			this.avDateValidite.BackColor = SystemColors.Control;
			this.avDateValidite.DateMin = null;
			this.avDateValidite.Location = new Point(143, 39);
			this.avDateValidite.Name = "avDateValidite";
			this.avDateValidite.Size = new Size(101, 21);
			this.avDateValidite.TabIndex = 21;
			// 
			// vLabel2
			// 
			this.vLabel2.BackColor = SystemColors.Control;
			this.vLabel2.ForeColor = SystemColors.WindowText;
			this.vLabel2.Location = new Point(262, 120);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new Size(83, 21);
			this.vLabel2.TabIndex = 22;
			this.vLabel2.Text = "Monnaie";
			this.vLabel2.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// avMonnaie
			// 
			this.avMonnaie.BackColor = SystemColors.Control;
			this.avMonnaie.FormSize = new Size(0, 0);
			this.avMonnaie.IgnoreRef = "";
			this.avMonnaie.Location = new Point(351, 120);
			this.avMonnaie.MaxLength = 0;
			this.avMonnaie.Name = "avMonnaie";
			this.avMonnaie.Size = new Size(193, 21);
			this.avMonnaie.TabIndex = 23;
			this.avMonnaie.TableToUse = AvTextBox.AvRechFile.table.Monnaie;
			// 
			// vLabel4
			// 
			this.vLabel4.BackColor = SystemColors.Control;
			this.vLabel4.ForeColor = SystemColors.WindowText;
			this.vLabel4.Location = new Point(262, 75);
			this.vLabel4.Name = "vLabel4";
			this.vLabel4.Size = new Size(142, 21);
			this.vLabel4.TabIndex = 17;
			this.vLabel4.Text = "Date de fin";
			this.vLabel4.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// vLabel3
			// 
			this.vLabel3.BackColor = SystemColors.Control;
			this.vLabel3.ForeColor = SystemColors.WindowText;
			this.vLabel3.Location = new Point(262, 48);
			this.vLabel3.Name = "vLabel3";
			this.vLabel3.Size = new Size(143, 21);
			this.vLabel3.TabIndex = 15;
			this.vLabel3.Text = "Date de début";
			this.vLabel3.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// vMontPour
			// 
			this.vMontPour.BackColor = SystemColors.Window;
			this.vMontPour.DecimalPlaces = 2;
			this.vMontPour.ForeColor = SystemColors.WindowText;
			this.vMontPour.Location = new Point(443, 21);
			this.vMontPour.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
			this.vMontPour.Name = "vMontPour";
			this.vMontPour.Size = new Size(101, 21);
			this.vMontPour.TabIndex = 14;
			// 
			// avDateFin
			// 
			this.avDateFin.BackColor = SystemColors.Control;
			this.avDateFin.DateMin = null;
			this.avDateFin.Location = new Point(443, 75);
			this.avDateFin.Name = "avDateFin";
			this.avDateFin.Size = new Size(101, 21);
			this.avDateFin.TabIndex = 18;
			// 
			// avDateDeb
			// 
			this.avDateDeb.BackColor = SystemColors.Control;
			this.avDateDeb.DateMin = null;
			this.avDateDeb.Location = new Point(443, 48);
			this.avDateDeb.Name = "avDateDeb";
			this.avDateDeb.Size = new Size(101, 21);
			this.avDateDeb.TabIndex = 16;
			// 
			// vLabelText
			// 
			this.vLabelText.BackColor = SystemColors.Control;
			this.vLabelText.ForeColor = SystemColors.WindowText;
			this.vLabelText.Location = new Point(262, 21);
			this.vLabelText.Name = "vLabelText";
			this.vLabelText.Size = new Size(175, 21);
			this.vLabelText.TabIndex = 13;
			this.vLabelText.Text = "Pourcentage des ventes";
			this.vLabelText.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// vGroupBox1
			// 
			this.vGroupBox1.BackColor = SystemColors.Control;
			this.vGroupBox1.Controls.Add(this.vRadioP100);
			this.vGroupBox1.Controls.Add(this.vRadioPourcentage);
			this.vGroupBox1.Controls.Add(this.vRadioFixe);
			this.vGroupBox1.Location = new Point(3, 6);
			this.vGroupBox1.Name = "vGroupBox1";
			this.vGroupBox1.Size = new Size(253, 90);
			this.vGroupBox1.TabIndex = 12;
			this.vGroupBox1.TabStop = false;
			this.vGroupBox1.Text = "Calcul du montant";
			// 
			// vRadioP100
			// 
			this.vRadioP100.AutoSize = true;
			this.vRadioP100.BackColor = SystemColors.Control;
			this.vRadioP100.Location = new Point(12, 42);
			this.vRadioP100.Name = "vRadioP100";
			this.vRadioP100.Size = new Size(86, 17);
			this.vRadioP100.TabIndex = 2;
			this.vRadioP100.TabStop = true;
			this.vRadioP100.Text = "Pourcentage";
			this.vRadioP100.UseVisualStyleBackColor = true;
			this.vRadioP100.CheckedChanged += new EventHandler(this.vRadioP100_CheckedChanged);
			// 
			// vRadioPourcentage
			// 
			this.vRadioPourcentage.AutoSize = true;
			this.vRadioPourcentage.BackColor = SystemColors.Control;
			this.vRadioPourcentage.Location = new Point(12, 67);
			this.vRadioPourcentage.Name = "vRadioPourcentage";
			this.vRadioPourcentage.Size = new Size(223, 17);
			this.vRadioPourcentage.TabIndex = 1;
			this.vRadioPourcentage.TabStop = true;
			this.vRadioPourcentage.Text = "Pourcentage des ventes entre deux dates";
			this.vRadioPourcentage.UseVisualStyleBackColor = true;
			this.vRadioPourcentage.CheckedChanged += new EventHandler(this.vRadioPourcentage_CheckedChanged);
			// 
			// vRadioFixe
			// 
			this.vRadioFixe.AutoSize = true;
			this.vRadioFixe.BackColor = SystemColors.Control;
			this.vRadioFixe.Location = new Point(12, 19);
			this.vRadioFixe.Name = "vRadioFixe";
			this.vRadioFixe.Size = new Size(83, 17);
			this.vRadioFixe.TabIndex = 0;
			this.vRadioFixe.TabStop = true;
			this.vRadioFixe.Text = "Montant fixe";
			this.vRadioFixe.UseVisualStyleBackColor = true;
			this.vRadioFixe.CheckedChanged += new EventHandler(this.vRadioFixe_CheckedChanged);
			// 
			// controlArrondi1
			// 
			this.controlArrondi1.BackColor = SystemColors.Control;
			this.controlArrondi1.Dock = DockStyle.Fill;
			this.controlArrondi1.Location = new Point(0, 296);
			this.controlArrondi1.Name = "controlArrondi1";
			this.controlArrondi1.Size = new Size(810, 267);
			this.controlArrondi1.TabIndex = 7;
			// 
			// vChoixBouton1
			// 
			this.vChoixBouton1.Dock = DockStyle.Top;
			this.vChoixBouton1.Font = new Font("Arial Black", 8.25F);
			this.vChoixBouton1.IconSize = 32;
			this.vChoixBouton1.ImageFromIconPack = null;
			this.vChoixBouton1.Location = new Point(0, 258);
			this.vChoixBouton1.MultiLineLabel = true;
			this.vChoixBouton1.Name = "vChoixBouton1";
			this.vChoixBouton1.Size = new Size(810, 38);
			this.vChoixBouton1.TabIndex = 8;
			this.vChoixBouton1.Text = "Gestion des arrondis sur le calcul du montant des bons en pourcentage des ventes";
			this.vChoixBouton1.TitreInfo = "Gestion des arrondis sur le calcul du montant des bons en pourcentage des ventes";
			this.vChoixBouton1.UseVisualStyleBackColor = true;
			// 
			// vPanel1
			// 
			this.vPanel1.Controls.Add(this.vCheckGBon);
			this.vPanel1.Dock = DockStyle.Top;
			this.vPanel1.Location = new Point(0, 38);
			this.vPanel1.Name = "vPanel1";
			this.vPanel1.Size = new Size(810, 26);
			this.vPanel1.TabIndex = 9;
			// 
			// vCheckGBon
			// 
			this.vCheckGBon.AutoSize = true;
			this.vCheckGBon.ImageFromIconPack = null;
			this.vCheckGBon.Location = new Point(15, 6);
			this.vCheckGBon.Name = "vCheckGBon";
			this.vCheckGBon.Size = new Size(232, 17);
			this.vCheckGBon.TabIndex = 0;
			this.vCheckGBon.Text = "Générer des bons de remise pour ce mailing";
			this.vCheckGBon.UseVisualStyleBackColor = false;
			this.vCheckGBon.CheckedChanged += new EventHandler(this.vCheckGBon_CheckedChanged);
			// 
			// GenerationBon
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.controlArrondi1);
			this.Controls.Add(this.vChoixBouton1);
			this.Controls.Add(this.vPanel3);
			this.Controls.Add(this.vPanel1);
			this.Controls.Add(this.vChoixBoutonBons);
			this.Name = "GenerationBon";
			this.Size = new Size(810, 563);
			this.vPanel3.ResumeLayout(false);
			this.vGroupBox2.ResumeLayout(false);
			this.vGroupBox2.PerformLayout();
			this.vGroupBox1.ResumeLayout(false);
			this.vGroupBox1.PerformLayout();
			this.vPanel1.ResumeLayout(false);
			this.vPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
