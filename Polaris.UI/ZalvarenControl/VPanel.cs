/*
 * Panel with no members beyond those inherited from Panel.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VPanel : Panel
    {
    }
}
