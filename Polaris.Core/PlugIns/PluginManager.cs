/*
 * Finds plugin classes and resolves scheduled tasks by reflection. On first access, Plugins loads
 * each .dll and .exe in the program folder whose assembly name is not loaded yet. It then creates,
 * in name order, each concrete Plugin subclass with a parameterless constructor from assemblies
 * that reference the core assembly. GetEntries flattens their menu entries and keeps those the
 * given rights allow. Cron tasks are resolved from an "Assembly|Namespace.Class" name and cached
 * per name, ignoring case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IOLicence;
using logger;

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
            // Example: if DroitsRequis holds two flags and the licence grants only one, the mask
            // test fails even when the user holds both. Null rights also refuse.
            return Licence != null && (Licence.Droits & DroitsRequis) == DroitsRequis && Droits != null && Droits.ContainsAll(DroitsRequis);
        }
    }

    public class PluginManager
    {
        public static readonly PluginManager DefaultManager = new PluginManager();

        private readonly ConcurrentDictionary<string, PluginCronTache> _CronTasks = new ConcurrentDictionary<string, PluginCronTache>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lazy runs the search once, on the first read of Plugins, and shares that result between
        /// threads.
        /// </summary>
        private readonly Lazy<Plugin[]> _Plugins = new Lazy<Plugin[]>(() => Cherche(AppDomain.CurrentDomain.BaseDirectory));

        // Greffons du programme : les classes dérivées de Plugin dans ses assemblages, chargés ou posés à côté de lui.
        public Plugin[] Plugins
        {
            get { return _Plugins.Value; }
        }

        // Entrées de menu des greffons que les droits du profil autorisent.
        public List<PluginEntry> GetEntries(Rights Droits)
        {
            return Plugins.SelectMany(p => p.Entries).Where(e => e.Autorise(Droits)).ToList();
        }

        private static Plugin[] Cherche(string Dossier)
        {
            // Already loaded names are skipped, and adding to the set also stops a second file
            // with the same assembly name from loading. Files that are not .NET assemblies or fail
            // to load are ignored.
            HashSet<string> charges = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (string f in Directory.GetFiles(Dossier, "*.dll").Concat(Directory.GetFiles(Dossier, "*.exe")))
            {
                try
                {
                    AssemblyName n = AssemblyName.GetAssemblyName(f);
                    if (charges.Add(n.Name))
                        Assembly.Load(n);
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException)
                {
                }
            }
            string core = typeof(Plugin).Assembly.GetName().Name;
            List<Plugin> res = new List<Plugin>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name))
            {
                // Only an assembly referencing the core assembly by name can derive from Plugin,
                // so dynamic assemblies and the rest are skipped before their types are read.
                if (a.IsDynamic || !a.GetReferencedAssemblies().Any(r => r.Name == core))
                    continue;
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some types fail to load, the ones that did load are still searched.
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                // Types are sorted by full name within each assembly, and assemblies by name, so
                // plugins come out in the same order on every run.
                foreach (Type t in types.Where(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).OrderBy(t => t.FullName))
                {
                    Plugin p = (Plugin)Activator.CreateInstance(t);
                    ULog.AppLog.Info("Greffon {0} ({1})", p.Name, t.FullName);
                    res.Add(p);
                }
            }
            return res.ToArray();
        }

        // Nom d'entrée "Assemblage|Espace.Classe" : la classe est chargée depuis l'assemblage à la première demande.
        public PluginCronTache SearchCronTaskByEntryName(string EntryName)
        {
            // A null name, a name without "|", or a name starting with "|" returns null and is not
            // cached.
            int sep = (EntryName ?? "").IndexOf('|');
            if (sep <= 0)
                return null;
            return _CronTasks.GetOrAdd(EntryName, n =>
            {
                // Example: "MyTasks|MyTasks.Purge" loads type MyTasks.Purge from assembly MyTasks.
                // A type that cannot be found yields null, and that null is kept in the cache for
                // the name as well.
                Type t = Type.GetType(n.Substring(sep + 1) + ", " + n.Substring(0, sep));
                return t == null ? null : new PluginCronTache(t, t.Name);
            });
        }
    }
}
