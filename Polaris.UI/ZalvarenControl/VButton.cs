using System.Windows.Forms;

namespace ZalvarenControl
{
    // Bouton ; une icône nommée hors pack d'icônes n'affiche rien.
    public class VButton : Button
    {
        public int IconSize { get; set; }
        public string ImageFromIconPack { get; set; }
        public bool MultiLineLabel { get; set; }
    }
}
