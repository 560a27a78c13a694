using System.ComponentModel;

namespace LienSGBDM.UIs
{
    // Composant du concepteur qui désigne la table SQL d'un écran d'enregistrement.
    public class FileSchema : Component
    {
        public string Table { get; set; } = "";

        public FileSchema(IContainer Container)
        {
            Container?.Add(this);
        }
    }
}
