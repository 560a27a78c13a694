namespace Mailing
{
    partial class SaisieExport
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Listes.BColumnHeader bColumnHeader1;
        private Listes.BListView vListeChamp;
        private ZalvarenControl.VSplitContainer vSplitContainer1;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VPanel vPanel1;
        private ZalvarenControl.VButton vExportation;
        private ZalvarenControl.VButton vEdition;
        internal Browse.Browse browse1;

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
            this.bColumnHeader1 = new Listes.BColumnHeader();
            this.vListeChamp = new Listes.BListView();
            this.vSplitContainer1 = new ZalvarenControl.VSplitContainer();
            this.browse1 = new Browse.Browse();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vPanel1 = new ZalvarenControl.VPanel();
            this.vEdition = new ZalvarenControl.VButton();
            this.vExportation = new ZalvarenControl.VButton();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
            this.vSplitContainer1.Panel1.SuspendLayout();
            this.vSplitContainer1.Panel2.SuspendLayout();
            this.vSplitContainer1.SuspendLayout();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.CheckBox = true;
            this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.InfoToolTip = "Cocher les données que vous voulez exporter dans le fichier";
            this.bColumnHeader1.ListView = this.vListeChamp;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.Text = "Données à exporter ";
            this.bColumnHeader1.Width = 400;
            // 
            // vListeChamp
            // 
            this.vListeChamp.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vListeChamp.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vListeChamp.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.vListeChamp.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.vListeChamp.ColorGrille = System.Drawing.Color.LightGray;
            this.vListeChamp.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.vListeChamp.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.vListeChamp.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.vListeChamp.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.vListeChamp.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeader1});
            this.vListeChamp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vListeChamp.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vListeChamp.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vListeChamp.HeaderCliquable = false;
            this.vListeChamp.Location = new System.Drawing.Point(0, 0);
            this.vListeChamp.Metro = false;
            this.vListeChamp.Name = "vListeChamp";
            this.vListeChamp.Size = new System.Drawing.Size(464, 192);
            this.vListeChamp.TabIndex = 0;
            this.vListeChamp.TailleHeader = 20;
            this.vListeChamp.Tailleligne = 18;
            this.vListeChamp.TailleSupHeader = 20;
            this.vListeChamp.Text = "listeAvecBouton1";
            this.vListeChamp.TreeColumn = this.bColumnHeader1;
            this.vListeChamp.EvCheckBoxChange += new System.EventHandler<Listes.EventArgsCheckBox>(this.vListeChamp_EvCheckBoxChange);
            // 
            // vSplitContainer1
            // 
            this.vSplitContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSplitContainer1.Location = new System.Drawing.Point(0, 0);
            this.vSplitContainer1.Name = "vSplitContainer1";
            this.vSplitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // vSplitContainer1.Panel1
            // 
            this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel1.Controls.Add(this.vListeChamp);
            // 
            // vSplitContainer1.Panel2
            // 
            this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel2.Controls.Add(this.browse1);
            this.vSplitContainer1.Panel2.Controls.Add(this.vLabel1);
            this.vSplitContainer1.Size = new System.Drawing.Size(464, 387);
            this.vSplitContainer1.SplitterDistance = 192;
            this.vSplitContainer1.TabIndex = 5;
            this.vSplitContainer1.TabStop = false;
            // 
            // browse1
            // 
            this.browse1.ActiveGroupeBy = true;
            this.browse1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browse1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browse1.BClone = null;
            this.browse1.BCreer = null;
            this.browse1.BLien = null;
            this.browse1.BModifier = null;
            this.browse1.BSelect = null;
            this.browse1.BSupprimer = null;
            this.browse1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browse1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browse1.ColorGrille = System.Drawing.Color.LightGray;
            this.browse1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.browse1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browse1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.browse1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browse1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browse1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browse1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browse1.GuidBrowse = "{30878276-A215-422E-8739-811D17EBF549}";
            this.browse1.LinkedTabForms = null;
            this.browse1.Location = new System.Drawing.Point(0, 19);
            this.browse1.Metro = false;
            this.browse1.Name = "browse1";
            this.browse1.SelectNiveauTree = 0;
            this.browse1.Size = new System.Drawing.Size(464, 172);
            this.browse1.SqlChampDeReference = "cm.no_membre";
            this.browse1.SQLLien = "";
            this.browse1.SupportLocalization = false;
            this.browse1.TabIndex = 0;
            this.browse1.TailleHeader = 6;
            this.browse1.Tailleligne = 4;
            this.browse1.TailleSupHeader = 6;
            this.browse1.Text = "browse1";
            this.browse1.TreeColumn = null;
            this.browse1.TypeFormSaisie = "";
            this.browse1.EventAvantGesliste += new System.EventHandler(this.browse1_EventAvantGesliste);
            this.browse1.EvClosed += new System.EventHandler(this.browse1_EvClosed);
            this.browse1.EvUpdateIUFirst += new System.EventHandler(this.browse1_EvUpdateIUFirst);
            // 
            // vLabel1
            // 
            this.vLabel1.AutoEllipsis = true;
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(0, 0);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Padding = new System.Windows.Forms.Padding(3);
            this.vLabel1.Size = new System.Drawing.Size(660, 19);
            this.vLabel1.TabIndex = 1;
            this.vLabel1.Text = "Attention : si vous exportez les données des cartes de fidélité, utilisez la fonc" +
                "tion filtre de la liste ci-dessus pour filtrer les cartes indésirables";
            // 
            // vPanel1
            // 
            this.vPanel1.Controls.Add(this.vEdition);
            this.vPanel1.Controls.Add(this.vExportation);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vPanel1.Location = new System.Drawing.Point(0, 387);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(464, 31);
            this.vPanel1.TabIndex = 6;
            // 
            // vEdition
            // 
            this.vEdition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vEdition.IconSize = 32;
            this.vEdition.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vEdition.ImageFromIconPack = "imprimer";
            this.vEdition.Location = new System.Drawing.Point(106, 8);
            this.vEdition.MultiLineLabel = true;
            this.vEdition.Name = "vEdition";
            this.vEdition.Size = new System.Drawing.Size(75, 23);
            this.vEdition.TabIndex = 7;
            this.vEdition.Text = "&Edition";
            this.vEdition.UseVisualStyleBackColor = true;
            this.vEdition.Click += new System.EventHandler(this.vEdition_Click);
            // 
            // vExportation
            // 
            this.vExportation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vExportation.IconSize = 32;
            this.vExportation.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vExportation.ImageFromIconPack = "Traitement";
            this.vExportation.Location = new System.Drawing.Point(0, 8);
            this.vExportation.MultiLineLabel = true;
            this.vExportation.Name = "vExportation";
            this.vExportation.Size = new System.Drawing.Size(100, 23);
            this.vExportation.TabIndex = 5;
            this.vExportation.Text = "Exportation";
            this.vExportation.UseVisualStyleBackColor = true;
            this.vExportation.Click += new System.EventHandler(this.vExportation_Click);
            // 
            // SaisieExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vSplitContainer1);
            this.Controls.Add(this.vPanel1);
            this.Name = "SaisieExport";
            this.Size = new System.Drawing.Size(464, 418);
            this.vSplitContainer1.Panel1.ResumeLayout(false);
            this.vSplitContainer1.Panel2.ResumeLayout(false);
            this.vSplitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
            this.vSplitContainer1.ResumeLayout(false);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
