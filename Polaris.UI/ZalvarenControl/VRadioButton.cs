/*
 * Radio button adding no members to the standard RadioButton.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VRadioButton : RadioButton
    {
    }
}
