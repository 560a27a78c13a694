using System;
using System.Windows.Forms;
using TemplateObjet;
using RenviNex.Utilitaire.TacheCron;
using ManagedReports.Cron;


namespace CronDesigner.CronTabConfControls
{
    public partial class ArgsBrouillardConf : ZalvarenControl.VUserControl, ICronConfControl
    {
        private ManagedReports.Cron.CronArgsBrouillard _data;

        public ArgsBrouillardConf()
        {
            InitializeComponent();

            // On écrase ici le filtre de base (issue d'un no_profil, donc à ExtractionCommerciale)
            cronReportConfig1.ChangeFilterQuery("FROM entvte");

        }


        public void PostData(string NoProfil)
        {
            cronReportConfig1.PostData(NoProfil);
        }


        #region Implémentation de ICronConfControl

        /// <summary>
        /// Returns an empty string when no report options are set, whatever the other settings.
        /// </summary>
        public string SaveToString()
        {
            // Remplissage de _data
            _data = new ManagedReports.Cron.CronArgsBrouillard();
            _data.Options = brouillardCaisseParam1.Options;
            // The filter XML is stored apart from ReportOptions, so it must be saved and restored
            // on its own.
            _data.XMLFilters = cronReportConfig1.GetFilterComponent().XMLFilter;
            _data.ReportOptions = cronReportConfig1.Value;
            _data.FeuilleJournee = vRadioButtonFJ.Checked;

            // Ecriture des données sous forme XML
            if (_data.ReportOptions == null)
                return "";
            else
                return _data.ToXml();
        }

        public void LoadFromString(string XML)
        {
            // Lecture des données depuis XML
            if (XML != "")
            {
                _data = SerializableXml<CronArgsBrouillard>.LoadFromXML(XML);
                // An unreadable XML gives default arguments instead of a null _data.
                if (_data == null)
                    _data = new CronArgsBrouillard();
            }
            else
                _data = new CronArgsBrouillard();

            // Remplissage de l'interface utilisateur
            brouillardCaisseParam1.Options = _data.Options;
            cronReportConfig1.Value = _data.ReportOptions;
            cronReportConfig1.GetFilterComponent().XMLFilter = _data.XMLFilters;
            vRadioButtonFJ.Checked = _data.FeuilleJournee;
            // Keeps exactly one of the two modes checked, matching FeuilleJournee.
            vRadioButtonBrouillard.Checked = !vRadioButtonFJ.Checked;

            // Called directly so the parameters panel matches the loaded mode even if no
            // CheckedChanged event is raised.
            UpdateUI();
        }
        #endregion

        /// <summary>
        /// Cash-journal parameters apply only in Brouillard mode and are greyed out for Feuille de
        /// journée.
        /// </summary>
        private void UpdateUI()
        {
            if(vRadioButtonFJ.Checked)
            {
                brouillardCaisseParam1.Enabled = false;
            }
            else
            {
                brouillardCaisseParam1.Enabled = true;
            }
        }

        private void vRadioButtonBrouillard_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void vRadioButton1_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI ();
        }
    }
}
