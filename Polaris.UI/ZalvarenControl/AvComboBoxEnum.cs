/*
 * Setting Enumeration rebuilds Items from the named enum's values, and OnFormat shows each one
 * through Libelles. The list therefore displays descriptions while SelectedItem stays the enum
 * value itself.
 */
using System;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Liste des valeurs de l'énumération nommée par Enumeration ("Espace.Type+Enum, Assemblage").
    public class AvComboBoxEnum : VComboBox
    {
        private string _Enumeration = "";

        public AvComboBoxEnum()
        {
            FormattingEnabled = true;
        }

        public string Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value ?? "";
                Items.Clear();
                // An unknown type name or a non-enum type leaves the list empty instead of
                // throwing.
                Type t = _Enumeration == "" ? null : Type.GetType(_Enumeration, false);
                if (t != null && t.IsEnum)
                    foreach (object v in Enum.GetValues(t))
                        Items.Add(v);
            }
        }

        protected override void OnFormat(ListControlConvertEventArgs e)
        {
            e.Value = Libelles.Libelle(e.ListItem);
            base.OnFormat(e);
        }
    }
}
