using System.Drawing;
using System.Windows.Forms;

namespace AvForm
{
    // Signale un contrôle en erreur : focus, fond coloré jusqu'à la sortie du contrôle et bulle portant le code d'erreur.
    public class VCtrlHotSpot
    {
        public readonly Control Control;
        public readonly int Code;

        public VCtrlHotSpot(Control Control, int Code)
        {
            this.Control = Control;
            this.Code = Code;
            if (Control == null || Control.IsDisposed)
                return;
            Color fond = Control.BackColor;
            Control.BackColor = Color.MistyRose;
            ToolTip bulle = new ToolTip();
            bulle.IsBalloon = true;
            bulle.ToolTipIcon = ToolTipIcon.Warning;
            bulle.ToolTipTitle = "Saisie";
            Control.Leave += delegate
            {
                Control.BackColor = fond;
                bulle.Dispose();
            };
            Control.Focus();
            if (Control.TopLevelControl != null) // hors fenêtre (page d'assistant cachée), le contrôle est marqué sans bulle
                bulle.Show(string.Format("Erreur 0x{0:X8}", Code), Control, 0, Control.Height, 4000);
        }
    }
}
