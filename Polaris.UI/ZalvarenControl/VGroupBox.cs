/*
 * Group box with no members beyond those of GroupBox.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VGroupBox : GroupBox
    {
    }
}
