/*
 * Lists mailing campaigns in the browse grid, sets a status icon on each row from its "maj"
 * column, and passes the selected row's reference to the history panel docked beside it. Each
 * selection change decides which buttons are enabled, using the current user's GestionPub right
 * and whether the closing-date cell is empty. The editions menu, opened from the button or from
 * the extra browse menu item, prints labels for one campaign or runs one of two yield reports.
 * Those reports are filtered by the history panel's date range and by every selected row. A
 * closure raised by the history panel reloads the list.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvSaisie;
using Browse;
using Clients.Etiquette;
using ExtractionWindow;
using Filters;
using IOLicence;
using Listes;
using LoadResources;
using MReportDesigner.UI.Manager;
using RepCommon;
using Templates;
using ZalvarenControl;

namespace Mailing
{
    public partial class ListePublipostage : ManagingWindow
    {
        /// <summary>
        /// Extra entry added to the browse's own menu; it opens the same editions menu as
        /// vButtonEtq.
        /// </summary>
        ZalvarenControl.VMenuItem _Edition;
        /// <summary>
        /// Ordinal of the "maj" column. It stays -1 until the first row is read, then is reused for
        /// every later row and every later load.
        /// </summary>
        int _Pos = -1;

        #region constructeur
        public ListePublipostage()
        {
            InitializeComponent();
            // The images are added in this order so they sit at indices 0, 1 and 2, the ImageIndex
            // values set on bStyle1, bStyle2 and bStyle3.
            imageList1.Images.Add(LoadPack.Images("EnAttente"));
            imageList1.Images.Add(LoadPack.Images("MiseJourErr"));
            imageList1.Images.Add(LoadPack.Images("MiseJourOK"));

            bLibelle.InfoToolTip = LoadPack.Translate("?IMG<MiseJourOK> Mailings terminés\n?IMG<EnAttente> Brouillons\n?IMG<MiseJourErr> Mailings indisponibles pour le moment");
            browse.procGT = this.IconMaj;

            _Edition = new VMenuItem(LoadPack.Translate("Edition du mailing"));
            _Edition.Click += new EventHandler(this._Edition_Click);
            browse.MBrowse.MenuItems.AddRange(new VMenuItem[] { _Edition });


        }
        #endregion

        void _Edition_Click(object sender, EventArgs e)
        {
            vContextMenuEdts.Show(vButtonEtq, new Point(0, 0));
        }

        #region IconeMaj
        /// <summary>
        /// Row callback given to browse.procGT. It sets the first cell's Apparence from maj: -1
        /// gives 3, 2 gives 4, and any other value, such as 0, gives 2.
        /// </summary>
        void IconMaj(IDataReader Reader, int l, BrowseColumnHeader[] TmpTableColAdd, BListViewItemCollection items, BListViewItem Item)
        {
            // Assumes the row for the current reader record is already the last item in the
            // collection.
            BListViewItem temp = (BListViewItem)items[items.Count - 1];

            if (_Pos == -1) _Pos = Reader.GetOrdinal("maj");

            int maj = Reader.GetInt32(_Pos);
            if (maj == -1)
                temp.data[0].Apparence = 3;
            else if (maj == 2)
                temp.data[0].Apparence = 4; //changeIcon
            else
                temp.data[0].Apparence = 2; //changeIcon
        }
        #endregion

        #region selectedIndexChanged
        private void browse_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selection, or when custom data 0 is not OpMaj.One, all three actions are
            // disabled and the history panel is emptied.
            if (browse.Selected == -1 || (OpMaj)browse.GetCustomData(0) != OpMaj.One)
            {
                vButtonModify.Enabled = vButtonDelete.Enabled = vButtonEtq.Enabled =false;
                historiqueMailing1.Clear();
                return;
            }
            vButtonDelete.Enabled = true;
            if (LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.GestionPub))
            {
                // An empty closing-date cell enables editing and editions. Without the right,
                // delete and modify stay off and only editions follow that cell.
                vButtonModify.Enabled = vButtonEtq.Enabled = (browse.Items[browse.Selected].data[bDate_Clo.Index].Text == "");
                vButtonDelete.Enabled = true;

            }
            else
            {
                vButtonEtq.Enabled = (browse.Items[browse.Selected].data[bDate_Clo.Index].Text == "");
                vButtonModify.Enabled=vButtonDelete.Enabled = false;
            }
            historiqueMailing1.SetNoMailing(Convert.ToString(browse.ChampDeReference));

        }
        #endregion

        #region Reactive
        private void MailingCloture_ApresParentReactive(object sender, EventArgs e)
        {
            // The list is regenerated only when the sender form closed with Retry.
            if (((Form)sender).DialogResult == DialogResult.Retry)
            {
                browse.GeneListe();
            }

        }
        #endregion

        #region vButtonEtq , vMenuItemEtiquette
        private void vButtonEtq_Click(object sender, EventArgs e)
        {

            vContextMenuEdts.Show(vButtonEtq, new Point(0, 0));
        }

        private void vMenuItemEtiquette_Click(object sender, EventArgs e)
        {
            if (browse.SelectValide())
            {
                EtiquetteClient eTQClient = new EtiquetteClient();
                // SelectValide guards this call, so a row is selected here; its reference value
                // becomes the label form's mailing number.
                eTQClient.No_EntMail = browse.GetChampDeReference(browse.Selected).ToString();
                eTQClient.ShowOwned(this);
            }
        }

        #endregion

        #region edition rendement

        private void vMenuItemRendement_Click(object sender, EventArgs e)
        {
            LaunchEdt("{d009e719-1990-4250-ad96-16b577beb69e}");
        }

        private void vMenuItemRendementCP_Click(object sender, EventArgs e)
        {
            LaunchEdt("{e4c690ac-94b0-441d-87ff-9759b026f8e2}");
        }

        /// <summary>
        /// Opens report RapportId with a filter over the returns view and entvte.
        /// </summary>
        private void LaunchEdt(string RapportId)
        {
            FrontEndFilterComponent filtre = new FrontEndFilterComponent();
            filtre.FilterQuery("FROM _view_d_entmail_retours, entvte");
            // Both criteria are cleared before the Include calls add the date range and one
            // Mailing value per selected row.
            filtre.ExcludeAll("Mailing");
            filtre.ExcludeAll("Date.Mouvement");
            filtre.Include("Date.Mouvement", historiqueMailing1.DateDebut, historiqueMailing1.DateFin);


            foreach (BListViewItem Item in browse.GetMultiSelect())
            {
                filtre.Include("Mailing", browse.GetChampDeReference(Item).ToString());
            }

            ReportBuilder rb = new ReportBuilder(RapportId, filtre.XMLFilter);
            rb.ShowOwned();
        }
        #endregion

        private void historiqueMailing1_EvCloture(object sender, EventArgs e)
        {
            // Once a campaign is closed it can no longer be edited, so these buttons are turned
            // off before the list is rebuilt.
            vButtonEtq.Enabled=vButtonModify.Enabled=false;
            browse.GeneListe();
        }
    }
}
