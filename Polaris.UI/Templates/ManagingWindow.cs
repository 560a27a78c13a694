/*
 * Hosts a Browse list in a tab, with create, modify, delete, select and close buttons. The
 * constructor hands the buttons to the browse, closes with OK on its Selection event, and
 * refreshes the buttons whenever the selection changes. Boutons sets visibility from
 * browse.Autorise and ModeSelection, and enables row actions only while browse.SelectValide holds;
 * it runs again on load and whenever Rights or ModeSelection changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Templates
{
    // Fenêtre de gestion d'une liste SQL (browse) : créer, modifier, supprimer selon les droits (Rights), choisir, fermer.
    public class ManagingWindow : VForm
    {
        protected VPictureBox vPictureBox;
        protected VLabel vLabelTxt;
        protected VSeparator vSeparator1;
        protected VSeparator vSeparator2;
        protected VTabControl vTabControl;
        protected VTabPage vTabPageMain;
        protected internal Browse.Browse browse;
        protected VButton vButtonCreate;
        protected VButton vButtonModify;
        protected VButton vButtonDelete;
        protected VButtonTemplate vButtonSelect;
        protected VButtonTemplate vButtonClose;

        private bool _ModeSelection;

        public ManagingWindow()
        {
            InitializeComponent();
            browse.BCreer = vButtonCreate;
            browse.BModifier = vButtonModify;
            browse.BSupprimer = vButtonDelete;
            browse.BSelect = vButtonSelect;
            // A choice in the list ends the dialog with DialogResult.OK; the Close button or
            // Escape, through CancelButton, closes without OK.
            browse.Selection += delegate
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            browse.SelectedIndexChanged += delegate { Boutons(); };
            vButtonClose.Click += delegate { Close(); };
        }

        // Droits nécessaires aux actions de la liste (voir Browse.Autorise).
        public CSTRights Rights
        {
            get { return browse.Rights; }
            set
            {
                browse.Rights = value;
                Boutons();
            }
        }

        public string Intro
        {
            get { return vLabelTxt.Text; }
            set { vLabelTxt.Text = value; }
        }

        public string Picture
        {
            get { return vPictureBox.ImageFromIconPack; }
            set { vPictureBox.ImageFromIconPack = value; }
        }

        // Ouverte pour choisir une ligne : le bouton Sélectionner (ou le double-clic) valide le choix.
        public bool ModeSelection
        {
            get { return _ModeSelection; }
            set
            {
                _ModeSelection = value;
                Boutons();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Runs before base.OnLoad, so Load handlers already see buttons that match the rights.
            Boutons();
            base.OnLoad(e);
        }

        // Les boutons d'une action que le profil n'a pas le droit de faire sont cachés.
        protected void Boutons()
        {
            vButtonCreate.Visible = browse.Autorise(CSTRights.CST_DROIT_CREATION);
            vButtonModify.Visible = browse.Autorise(CSTRights.CST_DROIT_CREATION);
            vButtonDelete.Visible = browse.Autorise(CSTRights.CST_DROIT_ENLEVER);
            vButtonSelect.Visible = _ModeSelection;
            // Modify, delete and select need a valid current row.
            vButtonModify.Enabled = vButtonDelete.Enabled = vButtonSelect.Enabled = browse.SelectValide();
        }

        /// <summary>
        /// Lays out a 718×286 client area: the tab grows with the window, the left-hand buttons
        /// stay at the bottom left, and select and close stay at the bottom right.
        /// </summary>
        private void InitializeComponent()
        {
            vPictureBox = new VPictureBox();
            vLabelTxt = new VLabel();
            vSeparator1 = new VSeparator();
            vSeparator2 = new VSeparator();
            vTabControl = new VTabControl();
            vTabPageMain = new VTabPage();
            browse = new Browse.Browse();
            vButtonCreate = new VButton();
            vButtonModify = new VButton();
            vButtonDelete = new VButton();
            vButtonSelect = new VButtonTemplate();
            vButtonClose = new VButtonTemplate();
            ((System.ComponentModel.ISupportInitialize)vPictureBox).BeginInit();
            vTabControl.SuspendLayout();
            vTabPageMain.SuspendLayout();
            SuspendLayout();
            AnchorStyles haut = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            AnchorStyles basGauche = AnchorStyles.Bottom | AnchorStyles.Left;
            AnchorStyles basDroite = AnchorStyles.Bottom | AnchorStyles.Right;
            vPictureBox.SetBounds(8, 8, 40, 40);
            vPictureBox.Name = "vPictureBox";
            vLabelTxt.SetBounds(56, 8, 638, 40);
            vLabelTxt.Anchor = haut;
            vLabelTxt.Name = "vLabelTxt";
            vSeparator1.SetBounds(56, 50, 646, 16);
            vSeparator1.Anchor = haut;
            vSeparator1.Name = "vSeparator1";
            vTabControl.SetBounds(8, 60, 702, 177);
            vTabControl.Anchor = haut | AnchorStyles.Bottom;
            vTabControl.Name = "vTabControl";
            vTabControl.Controls.Add(vTabPageMain);
            vTabPageMain.Name = "vTabPageMain";
            vTabPageMain.Text = "Liste";
            vTabPageMain.Controls.Add(browse);
            browse.Dock = DockStyle.Fill;
            browse.Name = "browse";
            vSeparator2.SetBounds(8, 237, 702, 16);
            vSeparator2.Anchor = basGauche | AnchorStyles.Right;
            vSeparator2.Name = "vSeparator2";
            vButtonCreate.SetBounds(6, 249, 75, 23);
            vButtonCreate.Text = "&Créer";
            vButtonModify.SetBounds(87, 249, 75, 23);
            vButtonModify.Text = "&Modifier";
            vButtonDelete.SetBounds(168, 249, 75, 23);
            vButtonDelete.Text = "&Supprimer";
            vButtonSelect.SetBounds(457, 249, 90, 23);
            vButtonSelect.ButtonTemplate = VButtonTemplateType.Selection;
            vButtonClose.SetBounds(635, 249, 75, 23);
            vButtonClose.ButtonTemplate = VButtonTemplateType.Fermer;
            vButtonCreate.Name = "vButtonCreate";
            vButtonModify.Name = "vButtonModify";
            vButtonDelete.Name = "vButtonDelete";
            vButtonSelect.Name = "vButtonSelect";
            vButtonClose.Name = "vButtonClose";
            vButtonCreate.Anchor = vButtonModify.Anchor = vButtonDelete.Anchor = basGauche;
            vButtonSelect.Anchor = vButtonClose.Anchor = basDroite;
            ClientSize = new Size(718, 286);
            Controls.AddRange(new Control[] { vPictureBox, vLabelTxt, vSeparator1, vTabControl, vSeparator2,
                vButtonCreate, vButtonModify, vButtonDelete, vButtonSelect, vButtonClose });
            CancelButton = vButtonClose;
            Name = "ManagingWindow";
            ((System.ComponentModel.ISupportInitialize)vPictureBox).EndInit();
            vTabControl.ResumeLayout(false);
            vTabPageMain.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
