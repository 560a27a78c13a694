/*
 * Hosts one RecordObjectControl in a form. The constructor sizes the window so the control exactly
 * fills the rectangle from GetDockableElement, and it takes the border style and the window's
 * minimum and maximum size from the control's resizable flag and size limits. The plugin name and
 * the modified-state query go to the hosted control while it is set, and to the form's own
 * behaviour otherwise. The get-back and validate-button hooks do nothing here and are left for
 * subclasses to override. Closing the form drops the child reference.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using AvForm;
using Listes;

namespace TemplateRecord
{
    public class RecordObjectContainer : VForm, Listes.IBrowseRecordFormTemplateContainer
    {
        private List<Int64> _TagSelect = new List<Int64>();

        protected RecordObjectControl Child;
        private System.ComponentModel.IContainer components;

        public List<Int64> TagSelect
        {
            get { return _TagSelect; }
        }

        /// <summary>
        /// Builds a container with no hosted control, so the plugin name and modified-state queries
        /// use the form itself and GetContain returns null.
        /// </summary>
        public RecordObjectContainer(): base()
        {
            Init();
            SetCanGetBack(false);
        }

        public RecordObjectContainer(RecordObjectControl Child):base()
        {
            this.Child = Child;
            // Init must run first, because GetDockableElement and the border offsets below read
            // the size that the designer code sets.
            Init();
            SuspendLayout();
            try
            {
                Rectangle r = GetDockableElement();
                // plusX and plusY are the space the form needs around the dockable area, such as
                // borders or the bars a subclass reserves; with the default rectangle both are 0.
                int plusX = Width - r.Width, plusY = Height - r.Height;

                // Anchoring is switched off while the form is resized, so the size change cannot
                // stretch the child before it is placed; full anchoring is restored after it is
                // positioned at the rectangle's origin.
                Child.Dock = DockStyle.None;
                Child.Anchor = AnchorStyles.None;

                Size = new Size(Child.Width + plusX, Child.Height + plusY);

                this.Controls.Add(this.Child);
                Child.Location = new Point(r.X, r.Y);
                Child.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                    | System.Windows.Forms.AnchorStyles.Left)
                                    | System.Windows.Forms.AnchorStyles.Right));

                // For a fixed window, the child's limits are pinned to its current size, so the
                // limit transfer below locks the window at that size.
                if (!this.Child._IsResizable)
                {
                    FormBorderStyle = FormBorderStyle.FixedDialog;
                    Child.MinimumSize = Child.Size;
                    Child.MaximumSize = Child.Size;
                    MaximizeBox = false;
                    MinimizeBox = false;
                }
                else
                {
                    FormBorderStyle = FormBorderStyle.Sizable;
                    MaximizeBox = true;
                    MinimizeBox = true;
                }

                // The window limits are the child limits plus the border space and the rectangle
                // offset, for example a child minimum of 200x100 with plusX 16, plusY 39 and the
                // rectangle at (0,0) gives a window minimum of 216x139.
                if (Child.MinimumSize.Width > 0)    // Si le minimum est à 0 kan redim la fenêtre on verra vraiment plus la fenêtre jusqu'à le taille de la fenêtre soit diff de 0
                    MinimumSize = new Size(Child.MinimumSize.Width + plusX + r.X, Child.MinimumSize.Height + plusY + r.Y);
                if (Child.MaximumSize.Height > 0)
                    MaximumSize = new Size(Child.MaximumSize.Width + plusX + r.X, Child.MaximumSize.Height + plusY + r.Y);
                // The child limits are cleared after being moved to the window, so the four-side
                // anchors can stretch the child freely as the window resizes.
                Child.MinimumSize = new Size(0,0);
                Child.MaximumSize = new Size(0, 0);
                NomDeSauveGarde = Child.GetType().Name;
                Child.TabIndex = 0;
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        /// <summary>
        /// The default covers the whole form, so there is no border offset; subclasses override it
        /// to keep room for their own elements.
        /// </summary>
        protected internal virtual Rectangle GetDockableElement()
        {
             return new Rectangle(0, 0, Width, Height);
        }

        protected virtual void Init()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keying plugins on the child's type gives each kind of record control its own plugin set,
        /// rather than one shared by the container type.
        /// </summary>
        protected override String GetNameForPlugin()
        {
            if (Child != null)
                return Child.GetType().ToString();
            else
                return GetType().ToString();
        }

        protected override bool ContainHasBeenModified()
        {
            if (Child != null)
                return Child.ContainHasBeenModified();
            else
                return base.ContainHasBeenModified();
        }

        IBrowseRecordFormTemplate IBrowseRecordFormTemplateContainer.GetContain()
        {
            return Child;
        }

        public virtual void SetCanGetBack(bool Value)
        {}

        public virtual bool GetCanGetBack()
        {
            return false;
        }

        public void SetTitle(String Title)
        {
            Text = Title;
        }

        public virtual void InitGetBack()
        {}

        public virtual void EnableValider()
        {}

        public virtual void DisableValider()
        {}

        /// <summary>
        /// After closing, Child is null, so the overrides above fall back to the form's own type
        /// and its base modified check.
        /// </summary>
        private void RecordObjectContainer_FormClosed(object sender, FormClosedEventArgs e)
        {
            Child = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(300, 147);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "RecordObjectContainer";
            this.Text = "Titre fenêtre";
            this.vToolTip.SetToolTip(this, "");
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RecordObjectContainer_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
