/*
 * Holds the XML-serialisable arguments of the till journal task: which sections to print as flags,
 * the filters as XML, the report output options, and whether to produce the day sheet.
 */
using System;
using System.ComponentModel;

namespace ManagedReports.Cron
{
    // Arguments de la tâche « brouillard de caisse / feuille de journée ».
    public class CronArgsBrouillard : TemplateObjet.SerializableXml<CronArgsBrouillard>
    {
        /// <summary>
        /// Each option is a distinct power of two, so they combine with | without colliding; for
        /// example, DetailVentes | ParCaisse is 6.
        /// </summary>
        [Flags]
        public enum BrouillardOptions
        {
            [Description("Détail des règlements")]
            DetailReglements = 1,
            [Description("Détail des ventes")]
            DetailVentes = 2,
            [Description("Une page par caisse")]
            ParCaisse = 4,
            [Description("Une page par vendeur")]
            ParVendeur = 8,
            [Description("Mouvements de caisse (entrées et sorties)")]
            Mouvements = 16
        }

        public BrouillardOptions Options = BrouillardOptions.DetailReglements;
        public string XMLFilters = "";
        public CronReportOptions ReportOptions;
        public bool FeuilleJournee;
    }
}
