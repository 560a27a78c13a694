using IOLicence;

namespace PlugIns
{
    // Entrée de menu d'un greffon : son chemin "Menu|Sous-menu|Entrée" et les droits que le profil doit tous avoir.
    public abstract class PluginEntry
    {
        public readonly string MenuPath;
        public readonly CSTRights DroitsRequis;

        protected PluginEntry(string MenuPath, params CSTRights[] Droits)
        {
            this.MenuPath = MenuPath;
            foreach (CSTRights d in Droits)
                DroitsRequis |= d;
        }

        public bool Autorise(Rights Droits)
        {
            return Droits != null && Droits.ContainsAll(DroitsRequis);
        }

        // Ce que fait l'entrée quand on la choisit.
        public abstract void Execute();
    }
}
