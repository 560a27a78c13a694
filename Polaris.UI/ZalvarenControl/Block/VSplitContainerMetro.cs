/*
 * Split container whose Inverser flag keeps the second panel's size fixed on resize, and which
 * batches layout during initialization.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalvarenControl.Block
{
    // Séparateur ; Inverser garde la taille du second panneau quand la fenêtre change de taille.
    public class VSplitContainerMetro : SplitContainer, ISupportInitialize
    {
        private bool _Inverser;

        public bool Inverser
        {
            get { return _Inverser; }
            set
            {
                _Inverser = value;
                FixedPanel = value ? FixedPanel.Panel2 : FixedPanel.None;
            }
        }

        void ISupportInitialize.BeginInit()
        {
            base.BeginInit();
            SuspendLayout();
        }

        void ISupportInitialize.EndInit()
        {
            base.EndInit();
            // Resumes the layout suspended in BeginInit and lays out at once, after every property
            // the designer set.
            ResumeLayout(true);
        }
    }
}
