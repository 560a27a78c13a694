using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VLabel : Label
    {
        // Couleurs posées par le concepteur, à garder telles quelles.
        public bool ColorFix { get; set; }
    }
}
