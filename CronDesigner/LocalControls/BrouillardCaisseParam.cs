/*
 * Shows every BrouillardOptions member as a checkable line labelled with its Description
 * attribute, and exposes the checked lines as one combined flag value through Options.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZalvarenControl;
using BrouillardOptions = ManagedReports.Cron.CronArgsBrouillard.BrouillardOptions;

namespace CronDesigner.LocalControls
{
    // Options du brouillard de caisse : une case par option.
    public class BrouillardCaisseParam : VUserControl
    {
        private readonly CheckedListBox _Liste = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.None };

        public BrouillardCaisseParam()
        {
            _Liste.FormattingEnabled = true;
            // Only the displayed text is replaced, so the items stay enum values and CheckedItems
            // can be cast back to BrouillardOptions.
            _Liste.Format += (s, e) => e.Value = ((Enum)e.ListItem).GetType().GetField(e.ListItem.ToString())
                .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).Cast<System.ComponentModel.DescriptionAttribute>().First().Description;
            foreach (BrouillardOptions o in Enum.GetValues(typeof(BrouillardOptions)))
                _Liste.Items.Add(o);
            _Liste.BackColor = SystemColors.Control;
            Controls.Add(_Liste);
        }

        public BrouillardOptions Options
        {
            // ORs the checked members; with none checked, the result is 0.
            get { return _Liste.CheckedItems.Cast<BrouillardOptions>().Aggregate((BrouillardOptions)0, (a, o) => a | o); }
            set
            {
                for (int i = 0; i < _Liste.Items.Count; i++)
                    _Liste.SetItemChecked(i, (value & (BrouillardOptions)_Liste.Items[i]) != 0);
            }
        }
    }
}
