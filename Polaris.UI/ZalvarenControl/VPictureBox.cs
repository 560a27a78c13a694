/*
 * PictureBox that only adds a settable icon-pack image name.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VPictureBox : PictureBox
    {
        public string ImageFromIconPack { get; set; }
    }
}
