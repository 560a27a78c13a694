using System;
using IOLicence;
using PlugIns;

namespace AvForm
{
    // Entrée de menu d'un greffon qui ouvre une fenêtre (VForm) possédée par la fenêtre principale.
    public class VFormPluginEntry : PluginEntry
    {
        public readonly string Icone;
        public readonly string Description;
        public readonly Type TypeFenetre;

        /// <summary>
        /// TypeFenetre must derive from VForm and have a public parameterless constructor, or
        /// Execute throws.
        /// </summary>
        public VFormPluginEntry(string Icone, string MenuPath, string Description, Type TypeFenetre, params CSTRights[] Droits)
            : base(MenuPath, Droits)
        {
            this.Icone = Icone;
            this.Description = Description;
            this.TypeFenetre = TypeFenetre;
        }

        /// <summary>
        /// Every call opens a new window; none is reused.
        /// </summary>
        public override void Execute()
        {
            ((VForm)Activator.CreateInstance(TypeFenetre)).ShowOwned();
        }
    }
}
