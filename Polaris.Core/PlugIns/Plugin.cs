namespace PlugIns
{
    // Greffon : un assemblage du programme le déclare en dérivant de Plugin ; PluginManager le trouve et lit ses entrées.
    public abstract class Plugin
    {
        protected abstract string GetName();

        protected abstract PluginEntry[] GetEntries();

        public string Name
        {
            get { return GetName(); }
        }

        public PluginEntry[] Entries
        {
            get { return GetEntries() ?? new PluginEntry[0]; }
        }
    }
}
