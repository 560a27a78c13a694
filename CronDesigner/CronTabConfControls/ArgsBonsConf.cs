/*
 * Edits a scheduled task's bons arguments: LoadFromString turns XML into a CronArgsBon and fills
 * the report and bons controls from it, while SaveToString rebuilds a new CronArgsBon from those
 * controls and serializes it.
 */
using System.Windows.Forms;
using TemplateObjet;
using piu_GestionStock.Metier;
using RenviNex.Utilitaire.TacheCron;

namespace CronDesigner.CronTabConfControls
{
    public partial class ArgsBonsConf : ZalvarenControl.VUserControl, ICronConfControl
    {
        private CronArgsBon _data;

        public ArgsBonsConf()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the bons control must exist first.
            bonsEditConfiguration1.CronTaskMode();
        }

        public void PostData(string NoProfil)
        {
            cronReportConfig1.PostData(NoProfil);
        }

        /// <summary>
        /// Returns an empty string rather than XML whenever the report control yields null options.
        /// </summary>
        public string SaveToString()
        {
            // Fill _data
            _data = new CronArgsBon();

            // Options de génération
            cronReportConfig1.GetFilterComponent().MakeSameExtractionThan(bonsEditConfiguration1.GetSelectedFilter());
            // Read only after the report filter copies the bons filter's extraction, so the saved
            // options carry it.
            _data.ReportOptions = cronReportConfig1.Value;
            // Bons options
            bonsEditConfiguration1.SaveTo(_data);

            // Write data as XML
            if (_data.ReportOptions == null)
                return "";
            else
                return _data.ToXml();
        }

        public void LoadFromString(string XML)
        {
            // An empty string means no saved settings, so defaults are loaded.
            if (XML != "")
            {
                _data = SerializableXml<CronArgsBon>.LoadFromXML(XML);
                // XML that fails to load also falls back to defaults before the controls are
                // filled.
                if (_data == null)
                    _data = new CronArgsBon();
            }
            else
                _data = new CronArgsBon();

            // Options de génération
            cronReportConfig1.Value = _data.ReportOptions;
            // Bons options
            bonsEditConfiguration1.LoadFrom(_data);
        }
    }
}
