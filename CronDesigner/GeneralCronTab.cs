/*
 * Window listing every automated task of the system. It only retitles the base CronTab, whose
 * constructor already built the filter that hides system tasks unless the checkbox is checked.
 */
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
using IOLicence;
using LoadResources;
using DesignProgress;

namespace CronDesigner
{
    /// <summary>
    /// Classe de création de la CronTable REP
    /// </summary>
    public class GeneralCronTab : CronTab
    {
        /// <summary>
        /// Créé la CronTab
        /// </summary>
        public GeneralCronTab() : base()
        {
            //Initialisation
            Text = LoadPack.Translate("Tâches automatisées du système");
            // Overwrites the description text that the base window shows above the list.
            vLabelTxt.Text = LoadPack.Translate("Ci-dessous sont listées l'intégralité des tâches automatisées devant être déclenchées sur le système.");
        }
    }
}
