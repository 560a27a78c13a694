using System;
using System.Windows.Forms;
using LienSGBDM;
using Listes;
using RepCommon;
using RepClient;
using NetworkLayer.Comm;
using RenviNex;
using TemplateObjet.ParamsControl;
using TemplateObjet;
using Templates;
using Parametrage.ConfigFile;
using piu_GestionStock.SQL;
using norroZo.Utilitaire;
using IOLicence;
using LoadResources;
using DesignProgress;

namespace CronDesigner
{
    /// <summary>
    /// Classe de création de la CronTable REP
    /// </summary>
    public partial class CronTab : ManagingWindow
    {
        /// <summary>
        /// Base filter set in the designer. RefreshFilter rebuilds from it each time, so the system
        /// condition is never appended twice.
        /// </summary>
        protected string _WhereSQL = "";

        /// <summary>
        /// Créé la CronTab
        /// </summary>
        public CronTab()
            : base()
        {
            //Initialisation
            InitializeComponent();

            // Each formatter receives the fields of its column's ChampSQL in order. For example,
            // column 2 gets r.url then r.port.
            browseColumnHeader2.procStyle = new ProcedureFormatage.PTransform(FormatReplicateur);
            browseColumnHeader4.procStyle = new ProcedureFormatage.PTransform(FormatOperationType);
            browseColumnHeader4.procStyle = new ProcedureFormatage.PTransform(FormatOperationType);
            browseColumnHeader7.procStyle = new ProcedureFormatage.PTransform(FormatTimeParam);

            // Must be read after InitializeComponent, which sets SqlAddWhere.
            _WhereSQL = browse.SqlAddWhere;

            //Si on est pas administrateur de GESTION, on affiche pas les CrontTab systèmes
            if (SGBDM.Replicateur.CurrentToken.OriginalToken.Kind != TokenKind.GESTION)
            {
                // Non-GESTION users get an unchecked, hidden box, so RefreshFilter always adds the
                // system-task condition for them.
                vCheckBoxShowAll.Checked = false;
                vCheckBoxShowAll.Visible = false;
            }

            //Rafraichissement de l'affichage
            RefreshFilter(false);
        }

        //Création d'une nouvelle crontab
        public static void CreateNewCronTask(AvForm.VForm Parent, PlugIns.PluginCronTache CronType, string XmlArgs)
        {
            //Création de l'enregistrement
            CronTabRecord CreationForm = new CronTabRecord();

            //Pré-définition des paramètres de la CronTask
            CreationForm.SetPreRecordedParams(CronType, XmlArgs);

            //Création de la fenêtre
            CreationForm.CreateRecordWindow(Parent);

            //Lancement de la fenêtre
            CreationForm.LoadData("", false, "");
        }

        //Format du type d'opération
        string FormatOperationType(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] RawData)
        {
            // RawData[0] is ct.operation, the entry name built by CronTabRecord.EntryName. An
            // entry with no matching loaded plugin shows "Inconnue".
            PlugIns.PluginCronTache CronTache = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName(Convert.ToString(RawData[0]));

            if (CronTache == null)
                return LoadPack.Translate("Inconnue");

            return CronTache.Name;
        }

        //Format du replicateur
        string FormatReplicateur(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] data)
        {
            // Gives "url : port", for example "host : 8080". A null url or port becomes empty text
            // instead of failing.
            return data[0]?.ToString() + " : " + Convert.ToString(data[1]);
        }

        //Format des paramètres horaire
        string FormatTimeParam(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] data)
        {
            // The row array is passed as the format arguments. It must hold at least six values,
            // in ChampSQL order: minutes, heures, jom, mois, annee, jos. For example "0 3 * * *
            // *".
            return String.Format("{0} {1} {2} {3} {4} {5}", data);
        }

        /// <summary>
        /// Changement du filtre sur la crontab
        /// </summary>
        private void vCheckBoxShowAll_CheckedChanged(object sender, EventArgs e)
        {
            // Immediate refresh here. The constructor passes false because the list is not visible
            // yet.
            RefreshFilter(true);
        }

        /// <summary>
        /// Rafraichissement du filtre de la CronTab
        /// </summary>
        public void RefreshFilter(bool Immediate)
        {
            // A base "a = 1" becomes "a = 1 AND (ct.options & N) = 0", where N is the integer
            // value of CronTabOptions.SYSTEM.
            if (vCheckBoxShowAll.Checked == false)
            {
                //Si on demande pas à montrer les CronTab systèmes
                browse.SqlAddWhere = _WhereSQL;

                // An empty base gets no leading AND.
                if (browse.SqlAddWhere != "")
                    browse.SqlAddWhere += " AND ";

                //On affiche que les CRONTASK de non système
                browse.SqlAddWhere += "(ct.options & " + Convert.ToString(Convert.ToInt32(CronTabOptions.SYSTEM)) + ") = 0";
            }
            else
            {
                // System tasks are shown, so only the base filter applies.
                browse.SqlAddWhere = _WhereSQL;
            }

            //Search without delay
            if ((Immediate == true) && (Visible == true))
                browse.GeneListe();
        }

        /// <summary>
        /// Lancement de la CronTask
        /// </summary>
        private void vButtonRun_Click(object sender, EventArgs e)
        {
            //Vérification
            if (browse.SelectValide())
            {
                //Construction d'un tableau et ajouter la ligne
                string[] ValuesNoInterne = browse.GetSelectedNoInterne();

                //Si on à rien coché, cela sert à rien d'envoyer la requete
                if (ValuesNoInterne.Length > 0)
                {
                    // The sends run inside the Traitment procedure. An exception thrown there
                    // reaches TraitmentComplete as Error.
                    Traitment FormTrait = new Traitment();

                    //Démarrage du traitement
                    FormTrait.Title = LoadPack.Translate("Lancement immédiat de la tâche");
                    FormTrait.Stats.AddStep(new ProgressStep(LoadPack.Translate("Lancement de la tâche..."),
                        LoadPack.Translate("La tâche CRON est programmée pour une exécution immédiate et va bientôt démarrer..."),
                        false));

                    FormTrait.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
                        {
                            Stats.ChangeToStep(1, 3);
                            Stats.CurrentNbMade++;

                            //Envoi une requête au secteur pour faire immédiatement la CronTab
                            foreach (string No_CronTab in ValuesNoInterne)
                            {
                                // One LAUNCHCRON query is sent per selected crontab number. The
                                // first answer that is not OK throws, so later numbers are not
                                // sent, while earlier ones are already scheduled.
                                RepMessage Repmsg = SGBDM.Replicateur.Send(Source, VNWPacket.BuildQuery("LAUNCHCRON", No_CronTab));

                                //Si renvoi non OK, exception
                                if(Repmsg.AnswerCode != RepMessage.CodeRéponse.TraitementOk)
                                    throw new RepException(Repmsg);
                            }
                        };

                    // The alert appears only on success. ExceptionHandled is left as received, so
                    // failures go to the normal error handling.
                    FormTrait.TraitmentComplete += delegate (Traitment Source, Exception Error, ref Boolean ExceptionHandled)
                        {
                            //Affichage d'une fenêtre d'alerte disant que l'opération a eu lieu
                            if (Error == null)
                                new AvForm.GeneralAlertWindow("", LoadPack.Translate("La tâche a bien été programmée sur le service et va débuter immédiatement !"),
                                    Parametre.CurrentUser.Params.LocalComportement.AlertDurationSec);
                        };

                    //Lancement du traitement
                    FormTrait.BeginExecute(FindForm(), new object[0]);
                }
            }

        }

        /// <summary>
        /// Changement de sélection de la Browse des CronTab.
        /// </summary>
        private void browse_SelectedIndexChanged(object Sender, EventArgs e)
        {
            //Si le bouton est valide, on permet le bouton du RUN
            if (browse.SelectValide())
                vButtonRun.Enabled = true;
            else
                vButtonRun.Enabled = false;
        }
    }
}
