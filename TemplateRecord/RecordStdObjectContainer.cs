/*
 * Hosts a RecordObjectControl above a bottom bar built in Init. Valider calls the child's
 * SaveData, Annuler closes the window, and a checkbox offers to create another record afterwards.
 * GetDockableElement reports the client area minus the bar, so the child is laid out above it.
 * InitGetBack shows the checkbox only while the child is in creation, and GetCanGetBack reads it
 * only while it is shown.
 */
using System.Drawing;
using System.Windows.Forms;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace TemplateRecord
{
    // Fenêtre standard d'une fiche : la fiche au-dessus d'une barre Valider (SaveData de la fiche), Annuler
    // et, en création, "créer un autre enregistrement ensuite".
    public class RecordStdObjectContainer : RecordObjectContainer
    {
        /// <summary>
        /// Height of the bar in pixels; GetDockableElement subtracts it so the child's area stops
        /// where the bar starts.
        /// </summary>
        private const int HauteurBarre = 40;
        private VPanel _Barre;
        private VButtonTemplate _Valider;
        private VButtonTemplate _Annuler;
        private VCheckBox _Encore;

        public RecordStdObjectContainer(RecordObjectControl Child)
            : base(Child)
        {
        }

        protected override void Init()
        {
            // The base setup runs first, so the bar is added to the controls after whatever the
            // base creates.
            base.Init();
            _Barre = new VPanel { Dock = DockStyle.Bottom, Height = HauteurBarre };
            _Valider = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Valider, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            _Annuler = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Annuler, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            _Encore = new VCheckBox { Text = "Créer un autre enregistrement ensuite", AutoSize = true, Visible = false };
            // Buttons are placed from the bar's right edge: Annuler spans Width-83 to Width-8, and
            // Valider spans Width-164 to Width-89, leaving 6 px between them. The right anchor
            // keeps these gaps when the bar is resized.
            _Annuler.SetBounds(_Barre.Width - 83, 8, 75, 23);
            _Valider.SetBounds(_Barre.Width - 164, 8, 75, 23);
            _Encore.Location = new Point(8, 12);
            _Valider.Click += delegate { Child?.SaveData(); };
            _Annuler.Click += delegate { Close(); };
            _Barre.Controls.AddRange(new Control[] { _Encore, _Valider, _Annuler });
            Controls.Add(_Barre);
            // Enter triggers Valider and Escape triggers Annuler on this form.
            AcceptButton = _Valider;
            CancelButton = _Annuler;
        }

        protected internal override Rectangle GetDockableElement()
        {
            return new Rectangle(0, 0, ClientSize.Width, ClientSize.Height - HauteurBarre);
        }

        public override void SetCanGetBack(bool Value)
        {
            _Encore.Checked = Value;
        }

        public override bool GetCanGetBack()
        {
            // A checked box hidden by InitGetBack still gives false, so the option only applies to
            // a record in creation.
            return _Encore.Visible && _Encore.Checked;
        }

        public override void InitGetBack()
        {
            // With no child, or a child not in creation, the option is hidden.
            _Encore.Visible = Child != null && Child.IsInCreation;
        }

        public override void EnableValider()
        {
            _Valider.Enabled = true;
        }

        public override void DisableValider()
        {
            _Valider.Enabled = false;
        }
    }
}
