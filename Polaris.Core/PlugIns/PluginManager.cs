using System;
using System.Collections.Concurrent;
using IOLicence;

namespace PlugIns
{
    // Tâche planifiée fournie par un greffon : la classe à instancier et les droits qu'elle exige.
    public class PluginCronTache
    {
        public readonly Type CallEntry;
        public readonly string Name;
        public CSTRights DroitsRequis = CSTRights.ACCESS_NEEDED;

        public PluginCronTache(Type CallEntry, string Name)
        {
            this.CallEntry = CallEntry;
            this.Name = Name;
        }

        // La licence et l'utilisateur doivent tous deux accorder les droits requis ; sans licence, refus.
        public bool Control(IOLicence.IOLicence Licence, Rights Droits)
        {
            return Licence != null && (Licence.Droits & DroitsRequis) == DroitsRequis && Droits != null && Droits.ContainsAll(DroitsRequis);
        }
    }

    public class PluginManager
    {
        public static readonly PluginManager DefaultManager = new PluginManager();

        private readonly ConcurrentDictionary<string, PluginCronTache> _CronTasks = new ConcurrentDictionary<string, PluginCronTache>(StringComparer.OrdinalIgnoreCase);

        // Nom d'entrée "Assemblage|Espace.Classe" : la classe est chargée depuis l'assemblage à la première demande.
        public PluginCronTache SearchCronTaskByEntryName(string EntryName)
        {
            int sep = (EntryName ?? "").IndexOf('|');
            if (sep <= 0)
                return null;
            return _CronTasks.GetOrAdd(EntryName, n =>
            {
                Type t = Type.GetType(n.Substring(sep + 1) + ", " + n.Substring(0, sep));
                return t == null ? null : new PluginCronTache(t, t.Name);
            });
        }
    }
}
