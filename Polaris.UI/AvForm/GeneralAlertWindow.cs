/*
 * Small topmost window that its own constructor shows without taking focus. It sits in the
 * bottom-right corner of the primary screen's working area. It closes when its timer fires or when
 * its text is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvForm
{
    // Alerte en bas à droite de l'écran qui se ferme seule après sec secondes (ou d'un clic).
    public class GeneralAlertWindow : Form
    {
        private Timer _Minuterie = new Timer();

        public GeneralAlertWindow(string Title, string Message, int sec)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            Text = Title;
            Label texte = new Label();
            texte.Dock = DockStyle.Fill;
            texte.Padding = new Padding(8);
            texte.ForeColor = SystemColors.InfoText;
            texte.Text = Message;
            texte.Click += delegate { Close(); };
            Controls.Add(texte);
            // The width is fixed at 300. The height fits the text wrapped at 284 px (300 minus 8
            // px of padding on each side) plus 20, with a minimum of 60, so a text 100 px tall
            // gives 120.
            ClientSize = new Size(300, Math.Max(60, TextRenderer.MeasureText(Message, texte.Font, new Size(284, 0), TextFormatFlags.WordBreak).Height + 20));
            Rectangle zone = Screen.PrimaryScreen.WorkingArea;
            // Width and Height are read after ClientSize is set, so they include the border and
            // the window sits 8 px from the edges.
            Location = new Point(zone.Right - Width - 8, zone.Bottom - Height - 8);
            // Zero or a negative sec still gives one second; sec = 5 gives 5000 ms.
            _Minuterie.Interval = Math.Max(1, sec) * 1000;
            _Minuterie.Tick += delegate { Close(); };
            _Minuterie.Start();
            Show();
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Minuterie.Dispose();
            base.Dispose(disposing);
        }
    }
}
