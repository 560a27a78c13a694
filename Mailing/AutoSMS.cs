/*
 * Configures the automatic SMS sending task through the cron configuration interface.
 * LoadFromString turns the task's XML into an options object, or a default one, and pushes it into
 * the client filter, voucher, SMS text and send-method controls, the radio buttons and the
 * auto-post checkbox. SaveToString reads those controls back into the same object and serializes
 * it. LoadFromString must run first, because SaveToString uses the options object without a null
 * check.
 */
using AvControl;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Listes;
using piu_GestionStock = ralrifen_GestionStock;
using ralrifen_GestionStock.Metier.Client;
using ralrifen_GestionStock.Utilitaire;
using RenviNex;
using TemplateRecord;
using TemplateObjet;
using ZalvarenControl;
using AvTextBox;
using AvForm;
using DesignProgress;
using GraphStat;
using LienSGBDM;
using LoadResources;
using Parametrage;
using RepCommon;
using IOLicence;
using MReportDesigner;
using Filters;

namespace Mailing
{
    /// <summary> Réprésente un controle de configuration de la tâche d'envoi automatique de SMS </summary>
    public partial class AutoSMS : VUserControl, RenviNex.Utilitaire.TacheCron.ICronConfControl
    {
        /// <summary>
        /// Single options object handed to selectClient1 and generationBon1, and written back by
        /// SaveToString.
        /// </summary>
        private piu_GestionStock.Utilitaire.SMSAutoOptions _SMSAutoOptions;

        /// <summary>Initialise une nouvelle instance de la classe <see cref="AutoSMS"/></summary>
        public AutoSMS()
        {
            InitializeComponent();
            // Offers every TypeEnvoi value as a choice in the send-method list.
            controlListTypeEnvoi.SetDatas(Enum.GetValues(typeof(piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi)));
        }

        public void LoadFromString(string XML)
        {
            _SMSAutoOptions = TemplateObjet.SerializableXml<piu_GestionStock.Utilitaire.SMSAutoOptions>.LoadFromXML(XML);
            // Unreadable or empty XML yields null here, and a default options object replaces it.
            if (_SMSAutoOptions == null)
                _SMSAutoOptions = new piu_GestionStock.Utilitaire.SMSAutoOptions();

            selectClient1.SetMailingParams(_SMSAutoOptions);
            selectClient1._RefreshListeFiltres(true);
            generationBon1.SetMailingParams(_SMSAutoOptions);
            generationBon1.RefreshBonUi();

            saisieSMS1.SmsMessage = _SMSAutoOptions.GetMailingParams().SmsMessage;
            controlListTypeEnvoi.RawValue = _SMSAutoOptions.GetMailingParams().Methods;

            // Values 0 to 3 map to the four radio buttons in order. Any other value checks none of
            // them, and SaveToString then keeps that value unchanged.
            switch (_SMSAutoOptions.TypeFiltre)
            {
                case 0:
                    vRadioSeul.Checked = true;
                    break;
                case 1:
                    vRadioDate1.Checked = true;
                    break;
                case 2:
                    vRadioDate2.Checked = true;
                    break;
                case 3:
                    vRadioDate3.Checked = true;
                    break;
            }
            vCheckAutoSMS.Checked = _SMSAutoOptions.AutoSMS;
            // Auto-posting only applies when TelPortable is among the selected methods, so the
            // checkbox is enabled only in that case.
            vCheckAutoSMS.Enabled = controlListTypeEnvoi.RawValue.Cast<piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi>().Contains(piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi.TelPortable);
            controlListTypeEnvoi.CheckChanged += (sender, e) =>
            {
                // Methods is updated as soon as a box changes, not at save time, so the filter
                // list refreshes against the new selection.
                _SMSAutoOptions.GetMailingParams().Methods = controlListTypeEnvoi.RawValue.Cast<piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi>().ToArray();
                vCheckAutoSMS.Enabled = controlListTypeEnvoi.RawValue.Cast<piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi>().Contains(piu_GestionStock.Metier.Client.MetierMailing.TypeEnvoi.TelPortable);
                selectClient1._RefreshListeFiltres(true);
            };
        }

        public void PostData(string NoProfil)
        {
         
        }

        public string SaveToString()
        {
            // Returns "" instead of XML when the voucher settings fail their check, leaving the
            // stored options unsaved.
            if (!generationBon1.CheckData())
                return "";

            // If no radio button is checked, TypeFiltre keeps the value it was loaded with.
            if (vRadioSeul.Checked)
                _SMSAutoOptions.TypeFiltre = 0;
            else if (vRadioDate1.Checked)
                _SMSAutoOptions.TypeFiltre = 1;
            else if (vRadioDate2.Checked)
                _SMSAutoOptions.TypeFiltre = 2;
            else if (vRadioDate3.Checked)
                _SMSAutoOptions.TypeFiltre = 3;

            _SMSAutoOptions.GetMailingParams().SmsMessage = saisieSMS1.SmsMessage; 

            _SMSAutoOptions.AutoSMS = vCheckAutoSMS.Checked;
            return _SMSAutoOptions.ToXml();
        }
    }
}
