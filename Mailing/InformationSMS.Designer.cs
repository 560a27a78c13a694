namespace Mailing
{
    partial class InformationSMS
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vButtonTemplate1 = new ZalvarenControl.Templates.VButtonTemplate();
            this.vWebBrowser1 = new ZalvarenControl.VWebBrowser();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vTabControl1 = new ZalvarenControl.VTabControl();
            this.vTabPage2 = new ZalvarenControl.VTabPage();
            this.vButton4 = new ZalvarenControl.VButton();
            this.vButton3 = new ZalvarenControl.VButton();
            this.vButton2 = new ZalvarenControl.VButton();
            this.vButton1 = new ZalvarenControl.VButton();
            this.browseEnvoi1 = new Mailing.BrowseEnvoi();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.avDate1 = new AvForm.AvDate();
            this.vTabPage1 = new ZalvarenControl.VTabPage();
            this.vPlusMois = new ZalvarenControl.VButton();
            this.vMoinsMois = new ZalvarenControl.VButton();
            this.avDate = new AvForm.AvDate();
            this.vTimer1 = new ZalvarenControl.VTimer();
            this.achatDeSMS1 = new Mailing.AchatDeSMS();
            this.vTabControl1.SuspendLayout();
            this.vTabPage2.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vButtonTemplate1
            // 
            this.vButtonTemplate1.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.BfVerrCan;
            this.vButtonTemplate1.Location = new System.Drawing.Point(906, 496);
            this.vButtonTemplate1.Name = "vButtonTemplate1";
            this.vButtonTemplate1.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vButtonTemplate1, "Ferme la fenêtre");
            this.vButtonTemplate1.UseVisualStyleBackColor = true;
            this.vButtonTemplate1.Click += new System.EventHandler(this.vButtonTemplate1_Click);
            // 
            // vWebBrowser1
            // 
            this.vWebBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vWebBrowser1.Location = new System.Drawing.Point(3, 37);
            this.vWebBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.vWebBrowser1.Name = "vWebBrowser1";
            this.vWebBrowser1.Size = new System.Drawing.Size(955, 412);
            this.vWebBrowser1.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vWebBrowser1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.Location = new System.Drawing.Point(3, 10);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(130, 21);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Mois du relevé d\'utilisation";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // vTabControl1
            // 
            this.vTabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTabControl1.Controls.Add(this.vTabPage2);
            this.vTabControl1.Controls.Add(this.vTabPage1);
            this.vTabControl1.Location = new System.Drawing.Point(12, 12);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new System.Drawing.Size(969, 478);
            this.vTabControl1.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vTabControl1, "");
            this.vTabControl1.SelectedIndexChanged += new System.EventHandler(this.vTabControl1_SelectedIndexChanged);
            // 
            // vTabPage2
            // 
            this.vTabPage2.Controls.Add(this.vButton4);
            this.vTabPage2.Controls.Add(this.vButton3);
            this.vTabPage2.Controls.Add(this.vButton2);
            this.vTabPage2.Controls.Add(this.vButton1);
            this.vTabPage2.Controls.Add(this.browseEnvoi1);
            this.vTabPage2.Controls.Add(this.vLabel2);
            this.vTabPage2.Controls.Add(this.avDate1);
            this.vTabPage2.Location = new System.Drawing.Point(4, 22);
            this.vTabPage2.Name = "vTabPage2";
            this.vTabPage2.Size = new System.Drawing.Size(961, 452);
            this.vTabPage2.TabIndex = 1;
            this.vTabPage2.Text = "Liste des travaux d\'envoi de SMS";
            this.vToolTip.SetToolTip(this.vTabPage2, "");
            // 
            // vButton4
            // 
            this.vButton4.IconSize = 16;
            this.vButton4.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButton4.ImageFromIconPack = "ProfilShowroom";
            this.vButton4.Location = new System.Drawing.Point(389, 9);
            this.vButton4.MultiLineLabel = true;
            this.vButton4.Name = "vButton4";
            this.vButton4.Size = new System.Drawing.Size(184, 21);
            this.vButton4.TabIndex = 9;
            this.vButton4.Text = "Liste des numéros en erreur";
            this.vToolTip.SetToolTip(this.vButton4, "Liste des numéros en erreur");
            this.vButton4.UseVisualStyleBackColor = true;
            this.vButton4.Click += new System.EventHandler(this.vButton4_Click);
            // 
            // vButton3
            // 
            this.vButton3.IconSize = 32;
            this.vButton3.ImageFromIconPack = "FlecheUp";
            this.vButton3.Location = new System.Drawing.Point(356, 9);
            this.vButton3.MultiLineLabel = true;
            this.vButton3.Name = "vButton3";
            this.vButton3.Size = new System.Drawing.Size(27, 21);
            this.vButton3.TabIndex = 8;
            this.vToolTip.SetToolTip(this.vButton3, "Envoyer les SMS");
            this.vButton3.UseVisualStyleBackColor = true;
            this.vButton3.Click += new System.EventHandler(this.vButton3_Click);
            // 
            // vButton2
            // 
            this.vButton2.IconSize = 32;
            this.vButton2.ImageFromIconPack = "Annuler";
            this.vButton2.Location = new System.Drawing.Point(323, 9);
            this.vButton2.MultiLineLabel = true;
            this.vButton2.Name = "vButton2";
            this.vButton2.Size = new System.Drawing.Size(27, 21);
            this.vButton2.TabIndex = 7;
            this.vToolTip.SetToolTip(this.vButton2, "Annuler l\'envoi sélectionné");
            this.vButton2.UseVisualStyleBackColor = true;
            this.vButton2.Click += new System.EventHandler(this.vButton2_Click);
            // 
            // vButton1
            // 
            this.vButton1.IconSize = 32;
            this.vButton1.ImageFromIconPack = "Reload";
            this.vButton1.Location = new System.Drawing.Point(290, 9);
            this.vButton1.MultiLineLabel = true;
            this.vButton1.Name = "vButton1";
            this.vButton1.Size = new System.Drawing.Size(27, 21);
            this.vButton1.TabIndex = 6;
            this.vToolTip.SetToolTip(this.vButton1, " Rafraîchir la liste");
            this.vButton1.UseVisualStyleBackColor = true;
            this.vButton1.Click += new System.EventHandler(this.vButton1_Click);
            // 
            // browseEnvoi1
            // 
            this.browseEnvoi1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browseEnvoi1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browseEnvoi1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseEnvoi1.BClone = null;
            this.browseEnvoi1.BCreer = null;
            this.browseEnvoi1.BModifier = null;
            this.browseEnvoi1.BSelect = null;
            this.browseEnvoi1.BSupprimer = null;
            this.browseEnvoi1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseEnvoi1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseEnvoi1.ColorGrille = System.Drawing.Color.LightGray;
            this.browseEnvoi1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.browseEnvoi1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseEnvoi1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.browseEnvoi1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseEnvoi1.FenetrePop = false;
            this.browseEnvoi1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseEnvoi1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseEnvoi1.Location = new System.Drawing.Point(6, 36);
            this.browseEnvoi1.Metro = false;
            this.browseEnvoi1.Name = "browseEnvoi1";
            this.browseEnvoi1.SelectNiveauTree = 0;
            this.browseEnvoi1.Size = new System.Drawing.Size(952, 413);
            this.browseEnvoi1.TabIndex = 5;
            this.browseEnvoi1.TailleHeader = 20;
            this.browseEnvoi1.Tailleligne = 18;
            this.browseEnvoi1.TailleSupHeader = 20;
            this.browseEnvoi1.Text = "browseEnvoi1";
            this.vToolTip.SetToolTip(this.browseEnvoi1, "");
            this.browseEnvoi1.TreeColumn = null;
            this.browseEnvoi1.TypeFormSaisie = "";
            // 
            // vLabel2
            // 
            this.vLabel2.Location = new System.Drawing.Point(3, 9);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(130, 21);
            this.vLabel2.TabIndex = 4;
            this.vLabel2.Text = "Mois du relevé d\'utilisation";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vToolTip.SetToolTip(this.vLabel2, "");
            // 
            // avDate1
            // 
            this.avDate1.BackColor = System.Drawing.SystemColors.Control;
            this.avDate1.DateMin = null;
            this.avDate1.FormatDate = "MMMM yyyy";
            this.avDate1.Location = new System.Drawing.Point(139, 9);
            this.avDate1.MoisAnnee = true;
            this.avDate1.Name = "avDate1";
            this.avDate1.Size = new System.Drawing.Size(145, 21);
            this.avDate1.TabIndex = 3;
            this.vToolTip.SetToolTip(this.avDate1, "");
            this.avDate1.DataChanged += new System.EventHandler(this.avDate1_DataChanged);
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.vPlusMois);
            this.vTabPage1.Controls.Add(this.vWebBrowser1);
            this.vTabPage1.Controls.Add(this.vMoinsMois);
            this.vTabPage1.Controls.Add(this.vLabel1);
            this.vTabPage1.Controls.Add(this.avDate);
            this.vTabPage1.Location = new System.Drawing.Point(4, 22);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new System.Drawing.Size(961, 452);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Relevé d\'utilisation\n";
            this.vToolTip.SetToolTip(this.vTabPage1, "");
            // 
            // vPlusMois
            // 
            this.vPlusMois.IconSize = 32;
            this.vPlusMois.ImageFromIconPack = "sqlpc_slow";
            this.vPlusMois.Location = new System.Drawing.Point(288, 10);
            this.vPlusMois.MultiLineLabel = true;
            this.vPlusMois.Name = "vPlusMois";
            this.vPlusMois.Size = new System.Drawing.Size(21, 21);
            this.vPlusMois.TabIndex = 2;
            this.vPlusMois.TabStop = false;
            this.vToolTip.SetToolTip(this.vPlusMois, "");
            this.vPlusMois.UseVisualStyleBackColor = true;
            this.vPlusMois.Click += new System.EventHandler(this.vPlusMois_Click);
            // 
            // vMoinsMois
            // 
            this.vMoinsMois.IconSize = 32;
            this.vMoinsMois.ImageFromIconPack = "sqlpc_fast";
            this.vMoinsMois.Location = new System.Drawing.Point(310, 10);
            this.vMoinsMois.MultiLineLabel = true;
            this.vMoinsMois.Name = "vMoinsMois";
            this.vMoinsMois.Size = new System.Drawing.Size(21, 21);
            this.vMoinsMois.TabIndex = 3;
            this.vMoinsMois.TabStop = false;
            this.vToolTip.SetToolTip(this.vMoinsMois, "");
            this.vMoinsMois.UseVisualStyleBackColor = true;
            this.vMoinsMois.Click += new System.EventHandler(this.vMoinsMois_Click);
            // 
            // avDate
            // 
            this.avDate.BackColor = System.Drawing.SystemColors.Control;
            this.avDate.DateMin = null;
            this.avDate.FormatDate = "MMMM yyyy";
            this.avDate.Location = new System.Drawing.Point(139, 10);
            this.avDate.MoisAnnee = true;
            this.avDate.Name = "avDate";
            this.avDate.Size = new System.Drawing.Size(145, 21);
            this.avDate.TabIndex = 1;
            this.vToolTip.SetToolTip(this.avDate, "");
            this.avDate.DataChanged += new System.EventHandler(this.avDate_DataChanged);
            // 
            // vTimer1
            // 
            this.vTimer1.Enabled = true;
            this.vTimer1.Interval = 30000;
            this.vTimer1.Tick += new System.EventHandler(this.vTimer1_Tick);
            // 
            // achatDeSMS1
            // 
            this.achatDeSMS1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.achatDeSMS1.Location = new System.Drawing.Point(576, 8);
            this.achatDeSMS1.Name = "achatDeSMS1";
            this.achatDeSMS1.Size = new System.Drawing.Size(405, 23);
            this.achatDeSMS1.TabIndex = 4;
            this.vToolTip.SetToolTip(this.achatDeSMS1, "");
            // 
            // InformationSMS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vButtonTemplate1;
            this.ClientSize = new System.Drawing.Size(993, 531);
            this.Controls.Add(this.achatDeSMS1);
            this.Controls.Add(this.vButtonTemplate1);
            this.Controls.Add(this.vTabControl1);
            this.Name = "InformationSMS";
            this.Text = "Gestion des SMS";
            this.vToolTip.SetToolTip(this, "");
            this.Load += new System.EventHandler(this.InformationSMS_Load);
            this.vTabControl1.ResumeLayout(false);
            this.vTabPage2.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate1;
        private ZalvarenControl.VWebBrowser vWebBrowser1;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VTabControl vTabControl1;
        private ZalvarenControl.VTabPage vTabPage1;
        private ZalvarenControl.VButton vPlusMois;
        private ZalvarenControl.VButton vMoinsMois;
        protected AvForm.AvDate avDate;
        private AchatDeSMS achatDeSMS1;
        private ZalvarenControl.VTabPage vTabPage2;
        private ZalvarenControl.VLabel vLabel2;
        protected AvForm.AvDate avDate1;
        private BrowseEnvoi browseEnvoi1;
        private ZalvarenControl.VButton vButton3;
        private ZalvarenControl.VButton vButton2;
        private ZalvarenControl.VButton vButton1;
        private ZalvarenControl.VButton vButton4;
        private ZalvarenControl.VTimer vTimer1;
    }
}
