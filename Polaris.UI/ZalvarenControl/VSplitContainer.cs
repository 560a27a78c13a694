/*
 * Split container with no members beyond the standard SplitContainer.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VSplitContainer : SplitContainer
    {
    }
}
