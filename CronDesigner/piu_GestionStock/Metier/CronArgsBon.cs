using System;
using System.ComponentModel;
using ManagedReports.Cron;

namespace piu_GestionStock.Metier
{
    // Arguments de la tâche d'édition des bons : les bons retenus (états, période, filtre) et la sortie du rapport.
    public class CronArgsBon : TemplateObjet.SerializableXml<CronArgsBon>
    {
        /// <summary>
        /// Values are powers of two so several states can be combined, for example Valides |
        /// Perimes = 5.
        /// </summary>
        [Flags]
        public enum EtatsBon
        {
            [Description("Bons valides")]
            Valides = 1,
            [Description("Bons utilisés")]
            Utilises = 2,
            [Description("Bons périmés")]
            Perimes = 4
        }

        public EtatsBon Etats = EtatsBon.Valides;
        // Bons émis dans les N jours avant l'exécution ; 0 = la période Du..Au.
        public int Jours = 7;
        /// <summary>
        /// Both bounds take today's date when the object is created, so a new instance covers a
        /// one-day period.
        /// </summary>
        public DateTime Du = DateTime.Today;
        public DateTime Au = DateTime.Today;
        public string XMLFilter = "";
        public CronReportOptions ReportOptions;
    }
}
