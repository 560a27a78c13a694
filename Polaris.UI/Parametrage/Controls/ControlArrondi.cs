/*
 * Edits an Arrondi as a step in a NumericUpDown and a direction in a combo box, and builds a new
 * Arrondi on every read.
 */
using System.Windows.Forms;
using TemplateObjet.ParamsControl.TypeParametre;

namespace Parametrage.Controls
{
    // Saisie d'un arrondi : pas et sens.
    public class ControlArrondi : ZalvarenControl.VUserControl
    {
        /// <summary>
        /// The step ranges from 0 to 1000 with two decimals and moves by 0.05.
        /// </summary>
        private readonly NumericUpDown _Pas = new NumericUpDown { DecimalPlaces = 2, Maximum = 1000, Increment = 0.05m, Left = 90, Width = 80 };
        private readonly ComboBox _Type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 180, Width = 120 };

        public ControlArrondi()
        {
            _Type.Items.AddRange(new object[] { Arrondi.TypeArrondi.Proche, Arrondi.TypeArrondi.Inferieur, Arrondi.TypeArrondi.Superieur });
            _Type.SelectedIndex = 0;
            Controls.AddRange(new Control[] { new Label { Text = LoadResources.LoadPack.Translate("Arrondi à"), Top = 3, Width = 85 }, _Pas, _Type });
            Height = 26;
        }

        public Arrondi Arrondi
        {
            // Each read returns a new object, so changing it does not affect the control until it
            // is assigned back.
            get { return new Arrondi { Pas = _Pas.Value, Type = (Arrondi.TypeArrondi)_Type.SelectedItem }; }
            set
            {
                // Null is shown as Arrondi.Empty(); a Pas outside 0–1000 makes NumericUpDown throw
                // ArgumentOutOfRangeException.
                Arrondi a = value ?? Arrondi.Empty();
                _Pas.Value = a.Pas;
                _Type.SelectedItem = a.Type;
            }
        }
    }
}
