/*
 * The placeholder is a child label covering the box. MajInterieur shows it only when it has text
 * and the box is empty and unfocused, and it reruns on every text, focus and placeholder change.
 * ForceColor reapplies the window background whenever ReadOnly changes. The label copies each new
 * background so the placeholder blends in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Zone de texte ; TextInterieur s'affiche en grisé tant que la zone est vide et sans focus.
    public class VTextBox : TextBox
    {
        private readonly Label _Interieur = new Label();
        private bool _ForceColor;

        public VTextBox()
        {
            _Interieur.AutoSize = false;
            _Interieur.Dock = DockStyle.Fill;
            _Interieur.ForeColor = SystemColors.GrayText;
            _Interieur.BackColor = SystemColors.Window;
            _Interieur.Visible = false;
            // The label sits on top of the input, so a click on it is passed on as focus.
            _Interieur.Click += delegate { Focus(); };
            Controls.Add(_Interieur);
        }

        public string TextInterieur
        {
            get { return _Interieur.Text; }
            set
            {
                _Interieur.Text = value ?? "";
                MajInterieur();
            }
        }

        // Garde le fond de saisie même en lecture seule.
        public bool ForceColor
        {
            get { return _ForceColor; }
            set
            {
                _ForceColor = value;
                // Clearing ForceColor leaves the current background as it is.
                if (value)
                    BackColor = SystemColors.Window;
            }
        }

        public bool SupportTransparency
        {
            get { return GetStyle(ControlStyles.SupportsTransparentBackColor); }
            set { SetStyle(ControlStyles.SupportsTransparentBackColor, value); }
        }

        private void MajInterieur()
        {
            // Focused is already true inside OnGotFocus, so the placeholder hides as soon as the
            // box gets focus.
            _Interieur.Visible = _Interieur.Text != "" && TextLength == 0 && !Focused;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            MajInterieur();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            MajInterieur();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            MajInterieur();
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            base.OnReadOnlyChanged(e);
            // Runs after the base handler, so the window colour set here is the one that remains.
            if (_ForceColor)
                BackColor = SystemColors.Window;
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            _Interieur.BackColor = BackColor;
        }
    }
}
