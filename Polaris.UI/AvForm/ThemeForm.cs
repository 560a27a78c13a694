/*
 * Keeps a window's position, size and state in DossierSauvegarde/NomDeSauveGarde.xml. The file is
 * written when the window closes and read back when it loads, and an empty name turns off both
 * steps. ApresLectureXml follows the restore and runs before the Load event, while
 * AvantSauvegardXml runs just before writing. A file that cannot be read is ignored, and disk or
 * permission errors while writing are ignored too.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AvForm
{
    // Fenêtre de base : sa place, sa taille et son état sont gardés dans un XML nommé NomDeSauveGarde.
    public class ThemeForm : Form
    {
        /// <summary>
        /// Shared by every ThemeForm: changing it moves where all windows read and write their
        /// files.
        /// </summary>
        public static string DossierSauvegarde = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Polaris", "Fenetres");

        public event EventHandler AvantSauvegardXml;
        public event EventHandler ApresLectureXml;

        private string _NomDeSauveGarde = "";
        public string NomDeSauveGarde
        {
            get { return _NomDeSauveGarde; }
            // Null is stored as empty, which turns off saving and restoring.
            set { _NomDeSauveGarde = value ?? ""; }
        }

        private string FichierXml
        {
            get { return Path.Combine(DossierSauvegarde, _NomDeSauveGarde + ".xml"); }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (_NomDeSauveGarde != "")
            {
                // Read before base.OnLoad so that Load handlers already see the restored geometry.
                LectureXml();
                if (ApresLectureXml != null)
                    ApresLectureXml(this, EventArgs.Empty);
            }
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_NomDeSauveGarde != "")
            {
                if (AvantSauvegardXml != null)
                    AvantSauvegardXml(this, EventArgs.Empty);
                SauvegardeXml();
            }
            base.OnFormClosed(e);
        }

        private void LectureXml()
        {
            if (!File.Exists(FichierXml))
                return;
            try
            {
                XElement x = XElement.Load(FichierXml);
                // A missing or non-numeric attribute throws here and ends in the catch, just like
                // an unreadable file.
                Rectangle r = new Rectangle((int)x.Attribute("X"), (int)x.Attribute("Y"), (int)x.Attribute("Largeur"), (int)x.Attribute("Hauteur"));
                // A rectangle that meets no current screen's working area, for example one saved
                // on a monitor now removed, is ignored, so the window keeps its default place.
                if (!Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(r)))
                    return;
                StartPosition = FormStartPosition.Manual;
                Location = r.Location;
                // The size is restored only for resizable borders; fixed windows keep their
                // designed size.
                if (FormBorderStyle == FormBorderStyle.Sizable || FormBorderStyle == FormBorderStyle.SizableToolWindow)
                    Size = r.Size;
                // Only Maximized is restored from Etat; any other saved state opens as a normal
                // window.
                if ((string)x.Attribute("Etat") == FormWindowState.Maximized.ToString())
                    WindowState = FormWindowState.Maximized;
            }
            catch (Exception)
            {
                // Un XML illisible est ignoré : la fenêtre garde sa place par défaut.
            }
        }

        private void SauvegardeXml()
        {
            // When the window is maximized or minimized, RestoreBounds is saved, so the
            // normal-size geometry is kept and Etat records the state.
            Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            try
            {
                // Creates the folder on the first save; disk or permission errors leave the
                // settings unsaved.
                Directory.CreateDirectory(DossierSauvegarde);
                new XElement("Fenetre", new XAttribute("X", r.X), new XAttribute("Y", r.Y), new XAttribute("Largeur", r.Width),
                    new XAttribute("Hauteur", r.Height), new XAttribute("Etat", WindowState)).Save(FichierXml);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
