/*
 * CheckBox that only adds a settable icon-pack image name.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VCheckBox : CheckBox
    {
        public string ImageFromIconPack { get; set; }
    }
}
