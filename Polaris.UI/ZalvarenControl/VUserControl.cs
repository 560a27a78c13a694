using System.Windows.Forms;

namespace ZalvarenControl
{
    // Contrôle utilisateur de base des écrans.
    public class VUserControl : UserControl
    {
    }
}
