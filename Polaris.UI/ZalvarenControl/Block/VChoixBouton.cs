using System.Windows.Forms;

namespace ZalvarenControl.Block
{
    // Bouton de choix d'un bloc ; TitreInfo s'affiche en bulle d'aide.
    public class VChoixBouton : VButton
    {
        private static readonly ToolTip _Bulle = new ToolTip();
        private string _TitreInfo = "";

        public string TitreInfo
        {
            get { return _TitreInfo; }
            set
            {
                _TitreInfo = value ?? "";
                _Bulle.SetToolTip(this, _TitreInfo);
            }
        }
    }
}
