using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Menu contextuel ; ses VMenuItem dessinés ont une barre de couleur ColorBar à gauche.
    public class VContextMenu : ContextMenu
    {
        public Color ColorBar { get; set; } = SystemColors.Highlight;
        public Image IconMenu { get; set; }
    }
}
