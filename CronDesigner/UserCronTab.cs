/*
 * Lists only the current profile's automated tasks. After the base constructor has run, it swaps
 * the saved base filter for a profile clause and rebuilds the browse filter from it.
 */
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
using IOLicence;
using LoadResources;
using DesignProgress;

namespace CronDesigner
{
    /// <summary>
    /// Classe de création de la CronTable REP
    /// </summary>
    public class UserCronTab : CronTab
    {
        /// <summary>
        /// Créé la CronTab
        /// </summary>
        public UserCronTab() : base()
        {
            //Initialisation
            Text = LoadPack.Translate("Mes tâches automatisées");
            vLabelTxt.Text = LoadPack.Translate("Cette fenêtre récapitule vos tâches automatisées, tâches que le service concerné démarrera automatiquement.");

            //Création du nouveau where
            _WhereSQL = "ct.no_profil = '" + ("" + SGBDM.Replicateur.CurrentUser.No_Profil).Replace("'", "''") + "'";

            // Every listed row belongs to the same owner, so the owner column is collapsed to zero
            // width.
            browseColumnHeader1.Width = 0;
            // With the checkbox hidden and unchecked, RefreshFilter always appends the clause that
            // excludes system tasks to the profile clause.
            vCheckBoxShowAll.Visible = false;
            vCheckBoxShowAll.Checked = false;

            // The base constructor already built SqlAddWhere from the old _WhereSQL, so it must be
            // rebuilt here. Quotes in the profile are doubled, so profile ab'c gives ct.no_profil
            // = 'ab''c'.
            RefreshFilter(false);
        }
    }
}
