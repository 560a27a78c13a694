/*
 * A bold title label docked at the top toggles Replie on click. Folding hides the container panel
 * and shrinks the control to the title's height, and unfolding restores the height recorded at
 * folding. The title paints its own arrow in its 18 px left padding, pointing right when folded
 * and down when open.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Groupe repliable : un clic sur le titre replie ou déplie vPanelContainer.
    public class VRetractGroup2 : VUserControl
    {
        private const int HauteurTitre = 21;
        private readonly Label _Titre = new Label();
        private readonly VPanel _vPanelContainer = new VPanel();
        private bool _Replie;
        private int _HauteurDepliee;

        public VRetractGroup2()
        {
            _Titre.Dock = DockStyle.Top;
            _Titre.Height = HauteurTitre;
            _Titre.Padding = new Padding(18, 0, 0, 0);
            _Titre.TextAlign = ContentAlignment.MiddleLeft;
            _Titre.Font = new Font(Font, FontStyle.Bold);
            _Titre.Cursor = Cursors.Hand;
            _Titre.Click += delegate { Replie = !Replie; };
            _Titre.Paint += Titre_Paint;
            _vPanelContainer.Name = "_vPanelContainer";
            // Placed under the title and anchored on every side, so it grows and shrinks with the
            // control.
            _vPanelContainer.Location = new Point(18, HauteurTitre);
            _vPanelContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_vPanelContainer);
            Controls.Add(_Titre);
        }

        public VPanel vPanelContainer
        {
            get { return _vPanelContainer; }
        }

        public string Title
        {
            get { return _Titre.Text; }
            set { _Titre.Text = value; }
        }

        public bool Replie
        {
            get { return _Replie; }
            set
            {
                // Ignoring a repeated value keeps _HauteurDepliee from being overwritten with the
                // folded height.
                if (value == _Replie)
                    return;
                _Replie = value;
                if (value)
                {
                    // _Replie starts false, so the first change is always a fold, and the height
                    // is recorded before any unfold reads it.
                    _HauteurDepliee = Height;
                    _vPanelContainer.Visible = false;
                    Height = HauteurTitre;
                }
                else
                {
                    Height = _HauteurDepliee;
                    _vPanelContainer.Visible = true;
                }
                // Repaints the title so the arrow flips.
                _Titre.Invalidate();
            }
        }

        private void Titre_Paint(object sender, PaintEventArgs e)
        {
            int x = 5, y = HauteurTitre / 2;
            // Centred on y 10: folded gives (5,5), (10,10), (5,15), and open gives (4,7), (14,7),
            // (9,12).
            Point[] fleche = _Replie
                ? new[] { new Point(x, y - 5), new Point(x + 5, y), new Point(x, y + 5) }
                : new[] { new Point(x - 1, y - 3), new Point(x + 9, y - 3), new Point(x + 4, y + 2) };
            e.Graphics.FillPolygon(SystemBrushes.ControlText, fleche);
        }
    }
}
