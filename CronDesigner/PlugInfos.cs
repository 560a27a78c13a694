/*
 * Adds three menu entries, each needing read rights, under the translated Système menu: system
 * tasks, the user's own tasks and label printing options. Each entry opens the given form type.
 */
using PlugIns;
using AvForm;
using IOLicence;
using LoadResources;

namespace CronDesigner
{
    // Entrées de menu des tâches automatisées et des options d'édition des étiquettes.
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "CronDesigner";
        }

        protected override PluginEntry[] GetEntries()
        {
            string systeme = LoadPack.Translate("&Système") + "|";
            return new PluginEntry[]
            {
                new VFormPluginEntry("", systeme + LoadPack.Translate("Tâches automatisées du &système"), "", typeof(GeneralCronTab), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", systeme + LoadPack.Translate("&Mes tâches automatisées"), "", typeof(UserCronTab), CSTRights.CST_DROIT_LECTURE),
                new VFormPluginEntry("", systeme + LoadPack.Translate("Options d'édition des &étiquettes"), "", typeof(LocalControls.EtqPrintOptions), CSTRights.CST_DROIT_LECTURE)
            };
        }
    }
}
