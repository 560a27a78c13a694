/*
 * Provides the SMS text editor: a multiline box that accepts only characters from a fixed set, a
 * combo of field tags that can be typed into it, and a label showing the count from
 * MetierMailing.PointParSMS. Each text change stores the box text in _SmsMessage. SmsMessage reads
 * that field and, when set, rewrites the box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ZalvarenControl;
using ralrifen_GestionStock.Metier.Client;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;

namespace Mailing
{
    public partial class vSaisieSMS : VUserControl
    {
        public vSaisieSMS()
        {
            InitializeComponent();
            // The tag list is built from every ChampSMS enum value and is skipped in the designer.
            if (!Parametre.Params.DesignMode)
            {
                this.vComboBoxBalise.Items.AddRange(ComboChampExportItem.GetAll().ToArray());
            }
        }

        #region ComboBox
        private void vComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vComboBoxBalise.SelectedItem != null)
            {
                vButtonInsertBalise.Enabled = true;
            }
            else
            {
                vButtonInsertBalise.Enabled = false;
            }
        }

        private void vButtonInsertBalise_Click(object sender, EventArgs e)
        {
            if (this.vComboBoxBalise.SelectedIndex >= 0)
            {
                var selected = (ComboChampExportItem)vComboBoxBalise.SelectedItem;
                // The tag is sent as keystrokes to the focused box, so it lands at the caret and
                // passes through vTextBoxSMS_KeyPress like typed input.
                vTextBoxSMS.Focus();
                System.Windows.Forms.SendKeys.SendWait(selected.GetBalise());
            }
        }

        public class ComboChampExportItem
        {
            public MetierMailing.ChampSMS Champ;
            public ComboChampExportItem(MetierMailing.ChampSMS Champ)
            {
                this.Champ = Champ;
            }

            /// <summary>
            /// An enum value named X yields "#X#".
            /// </summary>
            public string GetBalise()
            {
                return "#" + Enum.GetName(typeof(MetierMailing.ChampSMS), Champ) + "#";
            }

            /// <summary>
            /// The combo displays this description. Because the combo is sorted, items appear in
            /// description order, not enum order.
            /// </summary>
            public override string ToString()
            {
                return Champ.ReturnDescription();
            }

            public static List<ComboChampExportItem> GetAll()
            {
                List<ComboChampExportItem> Retour = new List<ComboChampExportItem>();
                foreach (MetierMailing.ChampSMS value in Enum.GetValues(typeof(MetierMailing.ChampSMS)))
                {
                    Retour.Add(new ComboChampExportItem(value));
                }
                return Retour;
            }
        }

        #endregion
        
        #region TextBoxSMS
        private void vTextBoxSMS_TextChanged(object sender, EventArgs e)
        {
            int PointParSMS = MetierMailing.PointParSMS(this.vTextBoxSMS.Text);
            vLabelNbMsg.Text = LoadPack.StringFormat("{0} sms minimum", PointParSMS);
            sauve();
        }



        private void vTextBoxSMS_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Any non-control character outside charset is dropped. Control keys such as Backspace
            // and Return still pass.
            if (!char.IsControl(e.KeyChar) && !charset.Contains(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        const string charset = "@£$¥èéùìòÇ"
                + "`Øø`"
                + "ÅåΔ_ΦΓΛΩΠΨΣΘΞ"
                + "`ÆæßÉ"
                + "!\"#¤%&'()*"
                + "+,-./"
                + "0123456789"
                + ":;<=>?"
                + "¡ABCDEFGHIJK"
                + "LMNOPQRSTUVWXYZ"
                + "ÄÖÑÜ§¿abcdefghij"
                + "klmnopqrstuvwxyz"
                + "äöñüà ";

        /// <summary>
        /// Writes the field directly rather than through the virtual SmsMessage setter, so an
        /// override's side effects don't run while the user types.
        /// </summary>
        private void sauve()
        {
            var texte = this.vTextBoxSMS.Text;
            _SmsMessage = texte;
        }
        #endregion

        public virtual string SmsMessage
        {
            get
            {
                return _SmsMessage;
            }
            set
            {
                _SmsMessage = value;
                
                // When the new value differs from the box text, assigning Lines raises
                // TextChanged. sauve then stores the box's own rendering of the text in
                // _SmsMessage.
                this.vTextBoxSMS.Lines = FormatString.TransformIntoLines(_SmsMessage);

            }
        }
        /// <summary>
        /// Starts empty, so the getter returns "" rather than null until a value is assigned.
        /// </summary>
        private string _SmsMessage = "";
        
    }
}
