/*
 * Tab control adding no members to the standard TabControl.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VTabControl : TabControl
    {
    }
}
