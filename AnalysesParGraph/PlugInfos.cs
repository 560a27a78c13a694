/*
 * Registers eight menu entries, each needing read rights, and each opening a FenetreStatistique
 * window built on a different statistic control type: revenue and attendance, each by year,
 * weekday, hour and month. Menu paths are built from translated segments joined by "|", so
 * "Statistiques|Chiffre d'affaires|Par année" puts an item two levels down. The generic window
 * creates its T control filled to the client area, takes T's type name as its title and runs
 * T.Compute when the form is shown.
 */
using System;
using System.Windows.Forms;

using PlugIns;
using AvForm;
using IOLicence;

using LoadResources;

namespace AnalysesParGraph
{
    // Entrées de menu des huit graphiques (chiffre d'affaires et fréquentation, par année, jour, heure et mois).
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "AnalysesParGraph";
        }

        protected override PluginEntry[] GetEntries()
        {
            // Each prefix ends with "|" so an entry only appends its leaf label, and both prefixes
            // start with the same translated root segment.
            string ca = LoadPack.Translate("&Statistiques") + "|" + LoadPack.Translate("&Chiffre d'affaires") + "|";
            string freq = LoadPack.Translate("&Statistiques") + "|" + LoadPack.Translate("&Fréquentation") + "|";
            return new PluginEntry[]
            {
                new VFormPluginEntry("", ca + LoadPack.Translate("Par &année"), "", typeof(FenetreStatistique<CA.CAAnnuel>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", ca + LoadPack.Translate("Par &jour de la semaine"), "", typeof(FenetreStatistique<CA.CAHebdo>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", ca + LoadPack.Translate("Par &heure"), "", typeof(FenetreStatistique<CA.CAHoraire>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", ca + LoadPack.Translate("Par &mois"), "", typeof(FenetreStatistique<CA.CAMensuel>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", freq + LoadPack.Translate("Par &année"), "", typeof(FenetreStatistique<Frequentation.FrequentationAnnuel>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", freq + LoadPack.Translate("Par &jour de la semaine"), "", typeof(FenetreStatistique<Frequentation.FrequentationHebdo>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", freq + LoadPack.Translate("Par &heure"), "", typeof(FenetreStatistique<Frequentation.FrequentationHoraire>), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", freq + LoadPack.Translate("Par &mois"), "", typeof(FenetreStatistique<Frequentation.FrequentationMensuel>), CSTRights.CST_DROIT_LECTURE),
            };
        }
    }

    // Fenêtre d'un graphique : le contrôle occupe la fenêtre et calcule une première fois à l'ouverture.
    public class FenetreStatistique<T> : VForm where T : GraphStat.FilteredStatistique, new()
    {
        /// <summary>
        /// The new() constraint lets the field build T directly, and Dock Fill makes the chart
        /// follow the window when it is resized.
        /// </summary>
        public readonly T Graphique = new T { Dock = DockStyle.Fill };

        public FenetreStatistique()
        {
            // The title is the type name of T, for example "CAAnnuel" for CA.CAAnnuel, not a
            // translated label.
            Text = typeof(T).Name;
            Size = new System.Drawing.Size(1100, 650);
            Controls.Add(Graphique);
            // The computation runs on Shown rather than in the constructor, so it starts once the
            // window is on screen. WinForms raises Shown only on the first display, so it runs
            // once per window.
            Shown += delegate { Graphique.Compute(); };
        }
    }
}
