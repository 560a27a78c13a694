/*
 * Main application window with a single menu bar. Its constructor registers it as
 * WindowsManager.Manager.MainWindow, the default owner used by VForm.ShowOwned. AjouteMenu builds
 * entries from a path and reuses entries that already exist.
 */
using System;
using System.Windows.Forms;

namespace AvForm
{
    // Fenêtre principale : un menu dont les entrées sont ajoutées par chemin "Menu|Sous-menu|Entrée".
    public class FenetrePrincipale : Form
    {
        public readonly MenuStrip MenuPrincipal = new MenuStrip();

        public FenetrePrincipale()
        {
            Text = "Polaris";
            Size = new System.Drawing.Size(1024, 700);
            MainMenuStrip = MenuPrincipal;
            Controls.Add(MenuPrincipal);
            WindowsManager.Manager.MainWindow = this;
        }

        public ToolStripMenuItem AjouteMenu(string Chemin, EventHandler Clic)
        {
            ToolStripItemCollection niveau = MenuPrincipal.Items;
            ToolStripMenuItem entree = null;
            // Each part is looked up by text at the current level and created if absent. For
            // example, "Fichier|Export|CSV" followed by "Fichier|Imprimer" share one Fichier menu.
            // Empty parts are skipped.
            foreach (string nom in Chemin.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                entree = null;
                foreach (ToolStripItem i in niveau)
                    if (i is ToolStripMenuItem && i.Text == nom)
                        entree = (ToolStripMenuItem)i;
                if (entree == null)
                {
                    entree = new ToolStripMenuItem(nom);
                    niveau.Add(entree);
                }
                niveau = entree.DropDownItems;
            }
            // The handler goes on the last entry only. An empty path returns null, and calling
            // again with the same path adds the handler a second time.
            if (entree != null && Clic != null)
                entree.Click += Clic;
            return entree;
        }
    }
}
