/*
 * Describes a cron task to launch, with its label, plugin, entry, option flags, configuration
 * string and report recipient, as an XML-serializable object. GetQuery wraps that XML in a
 * "LAUNCHCRON new" network query.
 */
using System;
using System.Runtime.Serialization.Json;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Un objet permettant de décrire les options d'une tâche
    /// </summary>
    public class CronTacheLaunchArgs : TemplateObjet.SerializableXml<CronTacheLaunchArgs>
    {
        public CronTabOptions Flags;

        /// <summary>
        /// The fields start as empty strings, so an object built by the parameterless constructor
        /// has no null text.
        /// </summary>
        public string Libelle = "";
        public string PluginName = "";
        public string EntryName = "";
        public string ConfigurationString = "";
        public string SendReportTo = "";

        /// <summary>
        /// Constructeur par défaut (pour XmlSerializer)
        /// </summary>
        public CronTacheLaunchArgs() { }

        /// <summary>
        /// Stores the arguments as given, without checks; SendReportTo is an empty string when it
        /// is left out.
        /// </summary>
        public CronTacheLaunchArgs(string Libelle, string PluginName, string EntryName, CronTabOptions Options, string Configuration, string SendReportTo = "")
        {
            this.Libelle = Libelle;
            this.PluginName = PluginName;
            this.EntryName = EntryName;
            this.Flags = Options;
            this.ConfigurationString = Configuration;
            this.SendReportTo = SendReportTo;
        }

        /// <summary>
        /// Uses the type's namespace-qualified FullName as the entry name and leaves SendReportTo
        /// empty.
        /// </summary>
        public CronTacheLaunchArgs(string Libelle, string PluginName, Type TypeOfEntry, CronTabOptions Options, string Configuration)
            : this(Libelle, PluginName, TypeOfEntry.FullName, Options, Configuration, "") { }

        /// <summary>
        /// Construit une requête réseau à l'aide des propriétés
        /// </summary>
        public NetworkLayer.Comm.VNWPacket GetQuery() { return NetworkLayer.Comm.VNWPacket.BuildQuery("LAUNCHCRON new", ToXml()); }
    }
}
