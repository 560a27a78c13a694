namespace Mailing
{
    partial class SelectClient
    {
        ///<summary>
        /// Required designer variable.
        ///</summary>
        private System.ComponentModel.IContainer components = null;

        ///<summary>
        /// Clean up any resources being used.
        ///</summary>
        ///<param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        ///<summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///</summary>
        private void InitializeComponent()
        {
            this.vCheckExclure = new ZalvarenControl.VCheckBox();
            this.vPanel1 = new ZalvarenControl.VPanel();
            this.vListBoxFilters = new Mailing.BMailingFilter();
            this.vButtonModFilter = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonDelFilter = new ZalvarenControl.Templates.VButtonTemplate();
            this.vLabelStartWith = new ZalvarenControl.VLabel();
            this.vRadioButtonAll = new ZalvarenControl.VRadioButton();
            this.vButtonRemoveCli = new ZalvarenControl.VButton();
            this.vRadioButtonNone = new ZalvarenControl.VRadioButton();
            this.vButtonAddCli = new ZalvarenControl.VButton();
            this.Bowseinfo = new BrowseStat();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vCheckExclure
            // 
            this.vCheckExclure.ImageFromIconPack = null;
            this.vCheckExclure.Location = new System.Drawing.Point(21, 62);
            this.vCheckExclure.Name = "vCheckExclure";
            this.vCheckExclure.Size = new System.Drawing.Size(195, 31);
            this.vCheckExclure.TabIndex = 27;
            this.vCheckExclure.Text = "Exclure les clients ne souhaitant pas être contactés";
            this.vCheckExclure.UseVisualStyleBackColor = false;
            this.vCheckExclure.Click += new System.EventHandler(this.vCheckExclure_CheckedChanged);
            // 
            // vPanel1
            // 
            this.vPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vPanel1.Controls.Add(this.vListBoxFilters);
            this.vPanel1.Controls.Add(this.vButtonModFilter);
            this.vPanel1.Controls.Add(this.vButtonDelFilter);
            this.vPanel1.Location = new System.Drawing.Point(222, 0);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(365, 212);
            this.vPanel1.TabIndex = 26;
            // 
            // vListBoxFilters
            // 
            this.vListBoxFilters.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vListBoxFilters.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vListBoxFilters.BClone = null;
            this.vListBoxFilters.BCreer = null;
            this.vListBoxFilters.BModifier = null;
            this.vListBoxFilters.BSelect = null;
            this.vListBoxFilters.BSupprimer = null;
            this.vListBoxFilters.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.vListBoxFilters.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.vListBoxFilters.ColorGrille = System.Drawing.Color.LightGray;
            this.vListBoxFilters.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.vListBoxFilters.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.vListBoxFilters.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.vListBoxFilters.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.vListBoxFilters.ColumnMove = false;
            this.vListBoxFilters.Dock = System.Windows.Forms.DockStyle.Top;
            this.vListBoxFilters.FenetrePop = false;
            this.vListBoxFilters.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vListBoxFilters.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vListBoxFilters.HeaderCliquable = false;
            this.vListBoxFilters.Location = new System.Drawing.Point(0, 0);
            this.vListBoxFilters.Metro = false;
            this.vListBoxFilters.Name = "vListBoxFilters";
            this.vListBoxFilters.SelectNiveauTree = 0;
            this.vListBoxFilters.Size = new System.Drawing.Size(365, 183);
            this.vListBoxFilters.TabIndex = 9;
            this.vListBoxFilters.TailleHeader = 20;
            this.vListBoxFilters.Tailleligne = 18;
            this.vListBoxFilters.TailleSupHeader = 20;
            this.vListBoxFilters.TreeColumn = null;
            this.vListBoxFilters.TypeFormSaisie = "";
            this.vListBoxFilters.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.vListBoxFilters_SelectedIndexChanged);
            // 
            // vButtonModFilter
            // 
            this.vButtonModFilter.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Modifier;
            this.vButtonModFilter.Enabled = false;
            this.vButtonModFilter.Location = new System.Drawing.Point(0, 189);
            this.vButtonModFilter.Name = "vButtonModFilter";
            this.vButtonModFilter.TabIndex = 10;
            this.vButtonModFilter.UseVisualStyleBackColor = true;
            this.vButtonModFilter.Click += new System.EventHandler(this.vButtonModFilter_Click);
            // 
            // vButtonDelFilter
            // 
            this.vButtonDelFilter.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Supprimer;
            this.vButtonDelFilter.Enabled = false;
            this.vButtonDelFilter.Location = new System.Drawing.Point(81, 189);
            this.vButtonDelFilter.Name = "vButtonDelFilter";
            this.vButtonDelFilter.TabIndex = 11;
            this.vButtonDelFilter.UseVisualStyleBackColor = true;
            this.vButtonDelFilter.Click += new System.EventHandler(this.vButtonDelFilter_Click);
            // 
            // vLabelStartWith
            // 
            this.vLabelStartWith.AutoSize = true;
            this.vLabelStartWith.Location = new System.Drawing.Point(-3, 0);
            this.vLabelStartWith.Name = "vLabelStartWith";
            this.vLabelStartWith.Size = new System.Drawing.Size(90, 13);
            this.vLabelStartWith.TabIndex = 20;
            this.vLabelStartWith.Text = "Commencer avec";
            // 
            // vRadioButtonAll
            // 
            this.vRadioButtonAll.AutoSize = true;
            this.vRadioButtonAll.Location = new System.Drawing.Point(21, 39);
            this.vRadioButtonAll.Name = "vRadioButtonAll";
            this.vRadioButtonAll.Size = new System.Drawing.Size(98, 17);
            this.vRadioButtonAll.TabIndex = 21;
            this.vRadioButtonAll.Text = "Tous les clients";
            this.vRadioButtonAll.UseVisualStyleBackColor = true;
            this.vRadioButtonAll.Click += new System.EventHandler(this.vRadioButtonAll_CheckedChanged);
            // 
            // vButtonRemoveCli
            // 
            this.vButtonRemoveCli.Enabled = false;
            this.vButtonRemoveCli.IconSize = 32;
            this.vButtonRemoveCli.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonRemoveCli.ImageFromIconPack = "enlever";
            this.vButtonRemoveCli.Location = new System.Drawing.Point(0, 166);
            this.vButtonRemoveCli.MultiLineLabel = true;
            this.vButtonRemoveCli.Name = "vButtonRemoveCli";
            this.vButtonRemoveCli.Size = new System.Drawing.Size(216, 46);
            this.vButtonRemoveCli.TabIndex = 24;
            this.vButtonRemoveCli.Text = "Retirer des clients avec un filtre";
            this.vButtonRemoveCli.UseVisualStyleBackColor = true;
            this.vButtonRemoveCli.Click += new System.EventHandler(this.vButtonRemoveCli_Click);
            // 
            // vRadioButtonNone
            // 
            this.vRadioButtonNone.AutoSize = true;
            this.vRadioButtonNone.Checked = true;
            this.vRadioButtonNone.Location = new System.Drawing.Point(21, 16);
            this.vRadioButtonNone.Name = "vRadioButtonNone";
            this.vRadioButtonNone.Size = new System.Drawing.Size(84, 17);
            this.vRadioButtonNone.TabIndex = 22;
            this.vRadioButtonNone.TabStop = true;
            this.vRadioButtonNone.Text = "Aucun client";
            this.vRadioButtonNone.UseVisualStyleBackColor = true;
            this.vRadioButtonNone.Click += new System.EventHandler(this.vRadioButtonAll_CheckedChanged);
            // 
            // vButtonAddCli
            // 
            this.vButtonAddCli.IconSize = 32;
            this.vButtonAddCli.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonAddCli.ImageFromIconPack = "Creer";
            this.vButtonAddCli.Location = new System.Drawing.Point(0, 99);
            this.vButtonAddCli.MultiLineLabel = true;
            this.vButtonAddCli.Name = "vButtonAddCli";
            this.vButtonAddCli.Size = new System.Drawing.Size(216, 61);
            this.vButtonAddCli.TabIndex = 23;
            this.vButtonAddCli.Text = "Ajouter des clients avec un filtre";
            this.vButtonAddCli.UseVisualStyleBackColor = true;
            this.vButtonAddCli.Click += new System.EventHandler(this.vButtonAddCli_Click);
            // 
            // Bowseinfo
            // 
            this.Bowseinfo.ActiveBoldRecherche = false;
            this.Bowseinfo.ActiveLecture = false;
            this.Bowseinfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Bowseinfo.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.Bowseinfo.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.Bowseinfo.BClone = null;
            this.Bowseinfo.BCreer = null;
            this.Bowseinfo.BModifier = null;
            this.Bowseinfo.BSelect = null;
            this.Bowseinfo.BSupprimer = null;
            this.Bowseinfo.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.Bowseinfo.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.Bowseinfo.ColorGrille = System.Drawing.Color.LightGray;
            this.Bowseinfo.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.Bowseinfo.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.Bowseinfo.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.Bowseinfo.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.Bowseinfo.ColumnMove = false;
            this.Bowseinfo.FenetrePop = false;
            this.Bowseinfo.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.Bowseinfo.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.Bowseinfo.HeaderCliquable = false;
            this.Bowseinfo.Location = new System.Drawing.Point(0, 218);
            this.Bowseinfo.MenuSauve = false;
            this.Bowseinfo.Metro = false;
            this.Bowseinfo.Name = "Bowseinfo";
            this.Bowseinfo.SauveBrowseList = false;
            this.Bowseinfo.SauveColList = false;
            this.Bowseinfo.SelectNiveauTree = 0;
            this.Bowseinfo.Size = new System.Drawing.Size(587, 346);
            this.Bowseinfo.TabIndex = 25;
            this.Bowseinfo.TailleHeader = 20;
            this.Bowseinfo.Tailleligne = 18;
            this.Bowseinfo.TailleSupHeader = 20;
            this.Bowseinfo.Text = "browse1";
            this.Bowseinfo.TreeColumn = null;
            this.Bowseinfo.TypeFormSaisie = "";
            // 
            // SelectClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vCheckExclure);
            this.Controls.Add(this.vPanel1);
            this.Controls.Add(this.Bowseinfo);
            this.Controls.Add(this.vLabelStartWith);
            this.Controls.Add(this.vRadioButtonAll);
            this.Controls.Add(this.vButtonRemoveCli);
            this.Controls.Add(this.vRadioButtonNone);
            this.Controls.Add(this.vButtonAddCli);
            this.Name = "SelectClient";
            this.Size = new System.Drawing.Size(590, 564);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ZalvarenControl.VCheckBox vCheckExclure;
        private ZalvarenControl.VPanel vPanel1;
        private Mailing.BMailingFilter vListBoxFilters;
        private ZalvarenControl.Templates.VButtonTemplate vButtonModFilter;
        private ZalvarenControl.Templates.VButtonTemplate vButtonDelFilter;
        private BrowseStat Bowseinfo;
        private ZalvarenControl.VLabel vLabelStartWith;
        private ZalvarenControl.VRadioButton vRadioButtonAll;
        private ZalvarenControl.VButton vButtonRemoveCli;
        private ZalvarenControl.VRadioButton vRadioButtonNone;
        private ZalvarenControl.VButton vButtonAddCli;
    }
}
