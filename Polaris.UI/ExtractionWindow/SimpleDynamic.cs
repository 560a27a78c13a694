/*
 * Dialog that edits one extraction filter through a PanneauFiltre panel. Valider copies the
 * panel's input into the filter and closes with OK. Annuler closes with Cancel and leaves the
 * filter unchanged.
 */
using System.Windows.Forms;
using Filters;
using Listes.Extraction;

namespace ExtractionWindow
{
    // Fenêtre de saisie d'un filtre d'extraction : Valider reporte la saisie dans le filtre et ferme sur OK.
    public class SimpleDynamic : AvForm.VForm
    {
        public SimpleDynamic(FilterComponent Filtre, string Titre)
        {
            Text = LoadResources.LoadPack.Translate("Filtre") + " : " + Titre;
            Size = new System.Drawing.Size(640, 140);
            PanneauFiltre panneau = new PanneauFiltre(Filtre) { Dock = DockStyle.Top };
            Button valider = new Button { Text = LoadResources.LoadPack.Translate("Valider"), DialogResult = DialogResult.OK, Left = 450, Top = 50 };
            Button annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel, Left = 540, Top = 50 };
            // Appliquer runs before Close, so the filter is already updated when ShowDialog
            // returns OK.
            valider.Click += delegate { panneau.Appliquer(); Close(); };
            annuler.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { valider, annuler, panneau });
            // Enter follows the Valider path, Appliquer included; Escape cancels without applying.
            AcceptButton = valider;
            CancelButton = annuler;
        }
    }
}
