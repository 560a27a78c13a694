namespace Mailing
{
    partial class ListePublipostage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bLibelle = new Browse.BrowseColumnHeader();
            this.bDate_Exp = new Browse.BrowseColumnHeader();
            this.bDate_Clo = new Browse.BrowseColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.bStyle1 = new Listes.BStyle();
            this.bStyle2 = new Listes.BStyle();
            this.bStyle3 = new Listes.BStyle();
            this.reActivation1 = new AvSaisie.ReActivation();
            this.vContextMenuEdts = new ZalvarenControl.VContextMenu();
            this.vMenuItemEtiquette = new ZalvarenControl.VMenuItem();
            this.vMenuItemSep1 = new ZalvarenControl.VMenuItem();
            this.vMenuItemRendement = new ZalvarenControl.VMenuItem();
            this.vMenuItemRendementCP = new ZalvarenControl.VMenuItem();
            this.vButtonEtq = new ZalvarenControl.VButton();
            this.historiqueMailing1 = new Mailing.HistoriqueMailing();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).BeginInit();
            this.vTabControl.SuspendLayout();
            this.vTabPageMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // vSeparator1
            // 
            this.vSeparator1.Size = new System.Drawing.Size(720, 16);
            this.vToolTip.SetToolTip(this.vSeparator1, "");
            // 
            // vSeparator2
            // 
            this.vSeparator2.Location = new System.Drawing.Point(8, 341);
            this.vSeparator2.Size = new System.Drawing.Size(776, 10);
            this.vToolTip.SetToolTip(this.vSeparator2, "");
            // 
            // vLabelTxt
            // 
            this.vLabelTxt.Size = new System.Drawing.Size(712, 40);
            this.vLabelTxt.Text = "Panneau de gestion des campagnes de publipostage";
            this.vToolTip.SetToolTip(this.vLabelTxt, "");
            // 
            // vButtonClose
            // 
            this.vButtonClose.Location = new System.Drawing.Point(709, 354);
            this.vButtonClose.TabIndex = 11;
            this.vToolTip.SetToolTip(this.vButtonClose, "Ferme la fenêtre");
            // 
            // vButtonSelect
            // 
            this.vButtonSelect.Location = new System.Drawing.Point(612, 354);
            this.vButtonSelect.TabIndex = 10;
            this.vToolTip.SetToolTip(this.vButtonSelect, "Sélectionne l\'élément");
            // 
            // vButtonCreate
            // 
            this.vButtonCreate.Location = new System.Drawing.Point(6, 354);
            this.vToolTip.SetToolTip(this.vButtonCreate, "Crée un nouvel enregistrement");
            // 
            // vButtonModify
            // 
            this.vButtonModify.Location = new System.Drawing.Point(87, 354);
            this.vToolTip.SetToolTip(this.vButtonModify, "Modifie l\'enregistrement actuellement sélectionné");
            // 
            // vButtonDelete
            // 
            this.vButtonDelete.Location = new System.Drawing.Point(168, 354);
            this.vToolTip.SetToolTip(this.vButtonDelete, "Supprime l\'enregistrement actuellement sélectionné");
            // 
            // vPictureBox
            // 
            this.vPictureBox.ImageFromIconPack = "clients";
            this.vToolTip.SetToolTip(this.vPictureBox, "");
            // 
            // vTabControl
            // 
            this.vTabControl.Size = new System.Drawing.Size(776, 279);
            this.vToolTip.SetToolTip(this.vTabControl, "");
            // 
            // vTabPageMain
            // 
            this.vTabPageMain.Controls.Add(this.historiqueMailing1);
            this.vTabPageMain.Size = new System.Drawing.Size(768, 253);
            this.vToolTip.SetToolTip(this.vTabPageMain, "");
            this.vTabPageMain.Controls.SetChildIndex(this.browse, 0);
            this.vTabPageMain.Controls.SetChildIndex(this.historiqueMailing1, 0);
            // 
            // browse
            // 
            this.browse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bLibelle,this.bDate_Exp,this.bDate_Clo});
            this.browse.Dock = System.Windows.Forms.DockStyle.Left;
            this.browse.GuidBrowse = "{82B63D99-CB59-4CB9-B771-84998E1FB77B}";
            this.browse.Rights = IOLicence.CSTRights.GestionPub;
            this.browse.Size = new System.Drawing.Size(431, 253);
            this.browse.SmallImageList = this.imageList1;
            this.browse.SqlAddColSelect = "ma.maj";
            this.browse.SqlAddTable = "mailing AS ma";
            this.browse.SqlChampDeReference = "ma.no_mailing";
            this.browse.StyleCase.AddRange(new Listes.BStyle[] {
            this.bStyle1,
            this.bStyle2,
            this.bStyle3});
            this.browse.TailleHeader = 20;
            this.browse.Tailleligne = 18;
            this.browse.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.browse, "");
            this.browse.TypeFormSaisie = "Mailing.Publipostage, Mailing";
            this.browse.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browse_SelectedIndexChanged);
            // 
            // bLibelle
            // 
            this.bLibelle.AutoGt = true;
            this.bLibelle.ChampSQL = "ma.libelle";
            this.bLibelle.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.ColForeColor = System.Drawing.Color.Black;
            this.bLibelle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bLibelle.IconPackImg = null;
            this.bLibelle.ListView = this.browse;
            this.bLibelle.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bLibelle.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.Text = "Libellé";
            this.bLibelle.Width = 200;
            // 
            // bDate_Exp
            // 
            this.bDate_Exp.AutoGt = true;
            this.bDate_Exp.ChampSQL = "ma.date_exp";
            this.bDate_Exp.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Exp.ColForeColor = System.Drawing.Color.Black;
            this.bDate_Exp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Exp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bDate_Exp.FormatChamp = RepCommon.ColumnCasing.Date;
            this.bDate_Exp.IconPackImg = null;
            this.bDate_Exp.ImageIndex = 0;
            this.bDate_Exp.ListView = this.browse;
            this.bDate_Exp.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bDate_Exp.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Exp.Text = "Date d\'expédition";
            this.bDate_Exp.Width = 90;
            // 
            // bDate_Clo
            // 
            this.bDate_Clo.AutoGt = true;
            this.bDate_Clo.ChampSQL = "ma.date_clo";
            this.bDate_Clo.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Clo.ColForeColor = System.Drawing.Color.Black;
            this.bDate_Clo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Clo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bDate_Clo.FormatChamp = RepCommon.ColumnCasing.Date;
            this.bDate_Clo.IconPackImg = null;
            this.bDate_Clo.ListView = this.browse;
            this.bDate_Clo.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bDate_Clo.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDate_Clo.Text = "Date de clôture";
            this.bDate_Clo.Width = 90;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(32, 32);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // bStyle1
            // 
            this.bStyle1.BackColor = System.Drawing.Color.White;
            this.bStyle1.CadreColor = System.Drawing.Color.Black;
            this.bStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle1.IconPackImg = null;
            this.bStyle1.IconSize = 32;
            this.bStyle1.ImageIndex = 0;
            this.bStyle1.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle1.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle2
            // 
            this.bStyle2.BackColor = System.Drawing.Color.White;
            this.bStyle2.CadreColor = System.Drawing.Color.Black;
            this.bStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle2.IconPackImg = null;
            this.bStyle2.IconSize = 32;
            this.bStyle2.ImageIndex = 1;
            this.bStyle2.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle2.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle3
            // 
            this.bStyle3.BackColor = System.Drawing.Color.White;
            this.bStyle3.CadreColor = System.Drawing.Color.Black;
            this.bStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle3.IconPackImg = null;
            this.bStyle3.IconSize = 32;
            this.bStyle3.ImageIndex = 2;
            this.bStyle3.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle3.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle3.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // reActivation1
            // 
            this.reActivation1.Champ = "flag";
            this.reActivation1.Liste = this.browse;
            this.reActivation1.Table = "entmail";
            // 
            // vContextMenuEdts
            // 
            this.vContextMenuEdts.ColorBar = System.Drawing.SystemColors.Highlight;
            this.vContextMenuEdts.IconMenu = null;
            this.vContextMenuEdts.MenuItems.AddRange(new ZalvarenControl.VMenuItem[] {
            this.vMenuItemEtiquette,
            this.vMenuItemSep1,
            this.vMenuItemRendement,
            this.vMenuItemRendementCP});
            // 
            // vMenuItemEtiquette
            // 
            this.vMenuItemEtiquette.Image = null;
            this.vMenuItemEtiquette.ImageFromIconPack = null;
            this.vMenuItemEtiquette.Index = 0;
            this.vMenuItemEtiquette.OwnerDraw = true;
            this.vMenuItemEtiquette.Text = "&Impression des étiquettes";
            this.vMenuItemEtiquette.Click += new System.EventHandler(this.vMenuItemEtiquette_Click);
            // 
            // vMenuItemSep1
            // 
            this.vMenuItemSep1.Image = null;
            this.vMenuItemSep1.ImageFromIconPack = null;
            this.vMenuItemSep1.Index = 1;
            this.vMenuItemSep1.OwnerDraw = true;
            this.vMenuItemSep1.Text = "-";
            // 
            // vMenuItemRendement
            // 
            this.vMenuItemRendement.Image = null;
            this.vMenuItemRendement.ImageFromIconPack = null;
            this.vMenuItemRendement.Index = 2;
            this.vMenuItemRendement.OwnerDraw = true;
            this.vMenuItemRendement.Text = "Edition du &rendement";
            this.vMenuItemRendement.Click += new System.EventHandler(this.vMenuItemRendement_Click);
            // 
            // vMenuItemRendementCP
            // 
            this.vMenuItemRendementCP.Image = null;
            this.vMenuItemRendementCP.ImageFromIconPack = null;
            this.vMenuItemRendementCP.Index = 3;
            this.vMenuItemRendementCP.OwnerDraw = true;
            this.vMenuItemRendementCP.Text = "Edition du rendement par &codes postaux";
            this.vMenuItemRendementCP.Click += new System.EventHandler(this.vMenuItemRendementCP_Click);
            // 
            // vButtonEtq
            // 
            this.vButtonEtq.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
            this.vButtonEtq.Enabled = false;
            this.vButtonEtq.IconSize = 32;
            this.vButtonEtq.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonEtq.ImageFromIconPack = "imprimer";
            this.vButtonEtq.Location = new System.Drawing.Point(257, 354);
            this.vButtonEtq.MultiLineLabel = true;
            this.vButtonEtq.Name = "vButtonEtq";
            this.vButtonEtq.Size = new System.Drawing.Size(83, 23);
            this.vButtonEtq.TabIndex = 6011;
            this.vButtonEtq.Text = "E&ditions";
            this.vToolTip.SetToolTip(this.vButtonEtq, "");
            this.vButtonEtq.UseVisualStyleBackColor = true;
            this.vButtonEtq.Click += new System.EventHandler(this.vButtonEtq_Click);
            // 
            // historiqueMailing1
            // 
            this.historiqueMailing1.BackColor = System.Drawing.SystemColors.Control;
            this.historiqueMailing1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historiqueMailing1.Location = new System.Drawing.Point(431, 0);
            this.historiqueMailing1.Name = "historiqueMailing1";
            this.historiqueMailing1.Padding = new System.Windows.Forms.Padding(3);
            this.historiqueMailing1.Size = new System.Drawing.Size(337, 253);
            this.historiqueMailing1.TabIndex = 1;
            this.vToolTip.SetToolTip(this.historiqueMailing1, "");
            this.historiqueMailing1.EvCloture += new System.EventHandler(this.historiqueMailing1_EvCloture);
            // 
            // ListePublipostage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 391);
            this.Controls.Add(this.vButtonEtq);
            this.Intro = "Panneau de gestion des campagnes de publipostage";
            this.MinimumSize = new System.Drawing.Size(800, 320);
            this.Name = "ListePublipostage";
            this.Picture = "clients";
            this.Rights = IOLicence.CSTRights.GestionPub;
            this.Text = "Publipostage";
            this.vToolTip.SetToolTip(this, "");
            this.Controls.SetChildIndex(this.vButtonEtq, 0);
            this.Controls.SetChildIndex(this.vSeparator2, 0);
            this.Controls.SetChildIndex(this.vButtonCreate, 0);
            this.Controls.SetChildIndex(this.vButtonModify, 0);
            this.Controls.SetChildIndex(this.vButtonDelete, 0);
            this.Controls.SetChildIndex(this.vButtonClose, 0);
            this.Controls.SetChildIndex(this.vButtonSelect, 0);
            this.Controls.SetChildIndex(this.vLabelTxt, 0);
            this.Controls.SetChildIndex(this.vPictureBox, 0);
            this.Controls.SetChildIndex(this.vSeparator1, 0);
            this.Controls.SetChildIndex(this.vTabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).EndInit();
            this.vTabControl.ResumeLayout(false);
            this.vTabPageMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        private Browse.BrowseColumnHeader bLibelle;
        private Browse.BrowseColumnHeader bDate_Exp;
        private Browse.BrowseColumnHeader bDate_Clo;
        private System.Windows.Forms.ImageList imageList1;
        private Listes.BStyle bStyle1;
        private Listes.BStyle bStyle2;
        private Listes.BStyle bStyle3;
        private AvSaisie.ReActivation reActivation1;
        private ZalvarenControl.VContextMenu vContextMenuEdts;
        private ZalvarenControl.VMenuItem vMenuItemEtiquette;
        private ZalvarenControl.VMenuItem vMenuItemSep1;
        private ZalvarenControl.VMenuItem vMenuItemRendement;
        private ZalvarenControl.VMenuItem vMenuItemRendementCP;
        private ZalvarenControl.VButton vButtonEtq;
        private HistoriqueMailing historiqueMailing1;
    }
}
