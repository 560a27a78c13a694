/*
 * Tooltip adding no members to the standard ToolTip component.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VTooltip : ToolTip
    {
    }
}
