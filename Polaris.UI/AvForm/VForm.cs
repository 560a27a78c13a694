/*
 * Base screen window built on ThemeForm. It loads add-ons through the static ChargeurAddons hook
 * and shows itself under an owner, by default the main window. It also enables or disables its
 * accept button. Before a user closes a window whose ContainHasBeenModified returns true, it asks
 * for confirmation; after closing it reactivates the owner, then raises ApresParentReactive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AvForm
{
    // Fenêtre de base des écrans : bulles d'aide, fenêtre possédée, add-ons, contrôle des modifications à la fermeture.
    public class VForm : ThemeForm
    {
        // Chargement des add-ons d'une fenêtre (PlugIns) : (fenêtre, noms recherchés) -> add-ons chargés.
        public static Func<VForm, string[], object[]> ChargeurAddons;

        /// <summary>
        /// Created inside _Composants, so it is disposed with the window.
        /// </summary>
        protected ToolTip vToolTip;
        private IContainer _Composants = new Container();
        private readonly List<string> _NomsPourAddons = new List<string>();
        private object[] _LoadedAddons = new object[0];
        private bool _Metro;

        public bool ForceClose;

        public event EventHandler ApresParentReactive;

        public VForm()
        {
            vToolTip = new ToolTip(_Composants);
        }

        public object[] LoadedAddons
        {
            get { return _LoadedAddons; }
        }

        public bool Metro
        {
            get { return _Metro; }
            set
            {
                _Metro = value;
                BackColor = value ? SystemColors.Window : SystemColors.Control;
            }
        }

        protected virtual string GetNameForPlugin()
        {
            return GetType().ToString();
        }

        public void AddNameForAddPlugin(string Name)
        {
            if (!_NomsPourAddons.Contains(Name))
                _NomsPourAddons.Add(Name);
        }

        public void ConstructPluginsAddons(string NamePluginsAddons)
        {
            List<string> noms = new List<string>(_NomsPourAddons);
            // The window's own type name comes first, then the names from AddNameForAddPlugin,
            // then NamePluginsAddons if it is not already listed. Example: type X.Fiche with
            // "Stock" added, called with "Stock", gives X.Fiche, Stock.
            noms.Insert(0, GetNameForPlugin());
            if (!string.IsNullOrEmpty(NamePluginsAddons) && !noms.Contains(NamePluginsAddons))
                noms.Add(NamePluginsAddons);
            // A missing hook and a null result both give an empty array, so LoadedAddons is never
            // null.
            _LoadedAddons = (ChargeurAddons == null ? null : ChargeurAddons(this, noms.ToArray())) ?? new object[0];
        }

        public void ShowOwned()
        {
            // Keeps the current owner if there is one; otherwise it uses the main window
            // registered in WindowsManager.Manager.
            ShowOwned(Owner ?? WindowsManager.Manager.MainWindow);
        }

        public void ShowOwned(Form Parent)
        {
            // A form cannot own itself, so in that case Owner is left as it is.
            if (Parent != this)
                Owner = Parent;
            // A window that is already visible is brought forward instead of being shown again.
            if (Visible)
                Activate();
            else
                Show();
        }

        public void Kill()
        {
            // ForceClose makes OnFormClosing skip the unsaved-changes question.
            ForceClose = true;
            Close();
        }

        protected virtual bool ContainHasBeenModified()
        {
            return false;
        }

        public virtual void EnableValider()
        {
            // AcceptButton is an IButtonControl; only one that is also a Control can be enabled,
            // and any other is left alone.
            if (AcceptButton is Control)
                ((Control)AcceptButton).Enabled = true;
        }

        public virtual void DisableValider()
        {
            if (AcceptButton is Control)
                ((Control)AcceptButton).Enabled = false;
        }

        // Contrôle le plus profond qui a le focus.
        public Control GetChildFocus()
        {
            Control c = ActiveControl;
            // Walks down nested ContainerControls, such as user controls, to the innermost active
            // control; it returns null when nothing is active.
            while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null)
                c = ((ContainerControl)c).ActiveControl;
            return c;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Asks only for a close by the user that is not already cancelled; closes from code,
            // at shutdown or through Kill pass straight through. The default button is No, so
            // Enter keeps the window open.
            if (!ForceClose && !e.Cancel && e.CloseReason == CloseReason.UserClosing && ContainHasBeenModified())
            {
                e.Cancel = MessageBox.Show(this, "Les modifications n'ont pas été enregistrées. Fermer la fenêtre quand même ?", Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The owner is read before base.OnFormClosed raises FormClosed.
            Form parent = Owner;
            base.OnFormClosed(e);
            // The owner is activated only if it still exists and is visible, so a hidden or closed
            // parent is not brought back.
            if (parent != null && !parent.IsDisposed && parent.Visible)
                parent.Activate();
            if (ApresParentReactive != null)
                ApresParentReactive(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _Composants != null)
            {
                _Composants.Dispose();
                _Composants = null;
            }
            base.Dispose(disposing);
        }
    }
}
