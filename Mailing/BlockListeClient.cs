/*
 * Lists the clients that a mailing targets, in a browse control. The constructor fixes the SQL
 * source and a placeholder filter of false, so the list stays empty at first. On each
 * reassignment, the mailing supplies its WHERE clause, the list is regenerated and its title shows
 * the mailing label.
 */
using Browse;
using Listes;
using LoadResources;
using LienSGBDM;
using ralrifen_GestionStock.Metier.Client;
using RepCommon;
using RenviNex;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalvarenControl.Block;
using TemplateObjet;
using TemplateRecord.Block;

namespace Mailing
{
    public class BlockListeClient : VBlockSaisie, IBlockSaisie<MetierMailing>
    {
        /// <summary>
        ///     The required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private VChoixBouton vChoixBoutonListCli;
        private Browse.Browse browseClients;
        private BrowseColumnHeader browseColumnHeaderNom;
        private BrowseColumnHeader browseColumnHeaderPrenom;
        private BrowseColumnHeader browseColumnHeaderMail;
        private BrowseColumnHeader browseColumnHeaderPhone;
        private BrowseColumnHeader browseColumnHeadercp;

        public BlockListeClient()
        {
            InitializeComponent();
            // Members drive the query. Every join is LEFT, so members with no diffusion link,
            // address, country or card still appear. SqlUseDistinct, set in the designer, merges
            // the duplicate rows that several links or cards produce.
            browseClients.SqlAddTable = "membre AS m " +
                        " LEFT JOIN clidiffusionlien as cdf USING(no_membre)" +
                        " LEFT JOIN clidiffusion as df USING(no_clidiffusion)" +
                        " LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) \r\n" +
                        "LEFT JOIN adresses AS ad ON(ad.no_adresses = fc.no_adresses )\r\n" +
                        "LEFT JOIN pays AS p ON(p.no_pays = ad.no_pays)\r\n" +
                        "LEFT JOIN carte AS c ON (c.no_membre = m.no_membre)";
            browseClients.SqlChampDeReference = "m.no_membre";
            // A literal false filter keeps the list empty until the mailing's own filter is
            // applied on reassignment.
            browseClients.SqlAddWhere = "false";
            AutoFormat.ForceFormat(browseColumnHeaderPhone, FormatHeaderType.aucun, new string[] { "m" });
            // Replaces the designer's plain m.tel1 field after forcing the format to none. The
            // column shows the first non-null result of getValidTelForSms for tel2, then tel1,
            // checked against the member's country, or an empty string when both are null.
            browseColumnHeaderPhone.ChampSQL = "coalesce(getValidTelForSms(m.tel2, p.no_pays), getValidTelForSms(m.tel1, p.no_pays), '')";

            EvMetierInit += (sender, e) =>
            {
            };
            EvReAffectation += (sender, e) =>
            {
                // The filter depends on the current mailing, so it is rebuilt on each reassignment
                // before the title is set.
                _RefreshListeClients();

                // The mailing label fills the {0} placeholder of the title string.
                browseClients.Text = LoadPack.StringFormat("Liste des clients du mailing : {0}", Metier.GetMailingLibelle());
            };
        }

        public MetierMailing Metier => (MetierMailing)_GetMetier.Metier;

        #region Interne
        private void _RefreshListeClients()
        {
            // Builds a new front-end context with its own progress object on each refresh. The
            // mailing uses it to produce the WHERE clause, which replaces the filter before
            // GeneListe reruns the query.
            ContexteMetier ctx = new ContexteFrontEnd(new DesignProgress.Traitment());
            browseClients.SqlAddWhere = Metier.GetMailingWhere(ctx);
            browseClients.GeneListe();
        }
        #endregion

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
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
            this.vChoixBoutonListCli = new ZalvarenControl.Block.VChoixBouton();
            this.browseClients = new Browse.Browse();
            this.browseColumnHeaderNom = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderPrenom = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderMail = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderPhone = new Browse.BrowseColumnHeader();
            this.browseColumnHeadercp = new Browse.BrowseColumnHeader();
            this.SuspendLayout();
            // 
            // vChoixBoutonListCli
            // 
            this.vChoixBoutonListCli.Dock = System.Windows.Forms.DockStyle.Top;
            this.vChoixBoutonListCli.Font = new System.Drawing.Font("Arial Black", 8.25F);
            this.vChoixBoutonListCli.IconSize = 32;
            this.vChoixBoutonListCli.ImageFromIconPack = null;
            this.vChoixBoutonListCli.Location = new System.Drawing.Point(0, 0);
            this.vChoixBoutonListCli.MultiLineLabel = true;
            this.vChoixBoutonListCli.Name = "vChoixBoutonListCli";
            this.vChoixBoutonListCli.Size = new System.Drawing.Size(810, 37);
            this.vChoixBoutonListCli.TabIndex = 17;
            this.vChoixBoutonListCli.Text = "Clients sélectionnés";
            this.vChoixBoutonListCli.TitreInfo = "Clients sélectionnés";
            this.vChoixBoutonListCli.UseVisualStyleBackColor = true;
            // 
            // browseClients
            // 
            this.browseClients.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browseClients.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseClients.BClone = null;
            this.browseClients.BCreer = null;
            this.browseClients.BLien = null;
            this.browseClients.BModifier = null;
            this.browseClients.BSelect = null;
            this.browseClients.BSupprimer = null;
            this.browseClients.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseClients.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseClients.ColorGrille = System.Drawing.Color.LightGray;
            this.browseClients.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.browseClients.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseClients.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.browseClients.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseClients.Columns.AddRange(new Listes.BColumnHeader[] {
            this.browseColumnHeaderNom,
            this.browseColumnHeaderPrenom,
            this.browseColumnHeaderMail,
            this.browseColumnHeaderPhone,
            this.browseColumnHeadercp});
            this.browseClients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseClients.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseClients.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseClients.GuidBrowse = "{633E6A48-85AB-4C5E-80AE-6D76DE4496A2}";
            this.browseClients.LinkedTabForms = null;
            this.browseClients.Location = new System.Drawing.Point(0, 37);
            this.browseClients.Metro = false;
            this.browseClients.Name = "browseClients";
            this.browseClients.SelectNiveauTree = 0;
            this.browseClients.Size = new System.Drawing.Size(810, 526);
            this.browseClients.SQLLien = "";
            this.browseClients.SqlUseDistinct = true;
            this.browseClients.SupportLocalization = false;
            this.browseClients.TabIndex = 18;
            this.browseClients.TailleHeader = 20;
            this.browseClients.Tailleligne = 18;
            this.browseClients.TailleSupHeader = 20;
            this.browseClients.Text = "browse1";
            this.browseClients.TreeColumn = null;
            this.browseClients.TypeFormSaisie = "";
            // 
            // browseColumnHeaderNom
            // 
            this.browseColumnHeaderNom.AutoGt = true;
            this.browseColumnHeaderNom.ChampSQL = "m.nom";
            this.browseColumnHeaderNom.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNom.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderNom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderNom.FormatChamp = RepCommon.ColumnCasing.Upper;
            this.browseColumnHeaderNom.IconPackImg = null;
            this.browseColumnHeaderNom.ListView = this.browseClients;
            this.browseColumnHeaderNom.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderNom.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNom.Text = "Nom";
            this.browseColumnHeaderNom.Width = 90;
            // 
            // browseColumnHeaderPrenom
            // 
            this.browseColumnHeaderPrenom.AutoGt = true;
            this.browseColumnHeaderPrenom.ChampSQL = "m.prenom";
            this.browseColumnHeaderPrenom.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrenom.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderPrenom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrenom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderPrenom.FormatChamp = RepCommon.ColumnCasing.Upper;
            this.browseColumnHeaderPrenom.IconPackImg = null;
            this.browseColumnHeaderPrenom.ListView = this.browseClients;
            this.browseColumnHeaderPrenom.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderPrenom.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrenom.Text = "Prénom";
            this.browseColumnHeaderPrenom.Width = 90;
            // 
            // browseColumnHeaderMail
            // 
            this.browseColumnHeaderMail.AutoGt = true;
            this.browseColumnHeaderMail.ChampSQL = "m.mail";
            this.browseColumnHeaderMail.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderMail.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderMail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderMail.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderMail.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.browseColumnHeaderMail.IconPackImg = null;
            this.browseColumnHeaderMail.ListView = this.browseClients;
            this.browseColumnHeaderMail.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderMail.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderMail.Text = "E-Mail";
            this.browseColumnHeaderMail.Width = 100;
            // 
            // browseColumnHeaderPhone
            // 
            this.browseColumnHeaderPhone.AutoGt = true;
            this.browseColumnHeaderPhone.ChampSQL = "m.tel1";
            this.browseColumnHeaderPhone.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPhone.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderPhone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPhone.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderPhone.IconPackImg = null;
            this.browseColumnHeaderPhone.ListView = this.browseClients;
            this.browseColumnHeaderPhone.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderPhone.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPhone.Text = "Téléphone";
            this.browseColumnHeaderPhone.Width = 80;
            // 
            // browseColumnHeadercp
            // 
            this.browseColumnHeadercp.AutoGt = true;
            this.browseColumnHeadercp.ChampSQL = "ad.code_postal";
            this.browseColumnHeadercp.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeadercp.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeadercp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeadercp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeadercp.FormatChamp = RepCommon.ColumnCasing.UpperFirst;
            this.browseColumnHeadercp.IconPackImg = null;
            this.browseColumnHeadercp.ListView = this.browseClients;
            this.browseColumnHeadercp.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeadercp.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeadercp.Text = "Code Postal";
            this.browseColumnHeadercp.Width = 90;
            // 
            // BlockListeClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browseClients);
            this.Controls.Add(this.vChoixBoutonListCli);
            this.Name = "BlockListeClient";
            this.Size = new System.Drawing.Size(810, 563);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
