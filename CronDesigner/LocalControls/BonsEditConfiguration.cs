/*
 * Edits the coupon-report arguments of a CronArgsBon: one checkbox per EtatsBon member, a date
 * range or, in scheduled mode, a day count, and a filter over the bon table. SaveTo and LoadFrom
 * copy values between the controls and a CronArgsBon. CronTaskMode swaps the date pickers for the
 * day count and makes SaveTo write that count instead of 0. The filter panel is rebuilt over
 * _Filtre after its XML is replaced, and its pending input is applied before the filter is read.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Filters;
using Listes.Extraction;
using piu_GestionStock.Metier;
using ZalvarenControl;

namespace CronDesigner.LocalControls
{
    // Bons à sortir : états, période (dates, ou en tâche planifiée les N jours avant l'exécution) et filtre.
    public class BonsEditConfiguration : VUserControl
    {
        private readonly VCheckBox[] _Etats;
        private readonly VLabel _LabelPeriode = new VLabel { Text = "Bons émis du", AutoSize = true, Location = new Point(6, 84) };
        private readonly DateTimePicker _Du = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 100 };
        private readonly DateTimePicker _Au = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 100 };
        private readonly VNumericUpDown _Jours = new VNumericUpDown { Minimum = 1, Maximum = 3660, Value = 7, Width = 60, Visible = false };
        private readonly FrontEndFilterComponent _Filtre = new FrontEndFilterComponent();
        private readonly VGroupBox _GroupeFiltre = new VGroupBox { Text = "Filtre des bons" };
        private PanneauFiltre _Panneau;
        private bool _CronMode;

        public BonsEditConfiguration()
        {
            // One checkbox per EtatsBon member, labelled with its Description and tagged with its
            // flag; First throws for a member without a Description. Rows are 24 pixels apart, so
            // three members sit at y 6, 30 and 54, above the period row at 80.
            _Etats = Enum.GetValues(typeof(CronArgsBon.EtatsBon)).Cast<CronArgsBon.EtatsBon>().Select((e, i) => new VCheckBox
            {
                Text = typeof(CronArgsBon.EtatsBon).GetField(e.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
                    .Cast<System.ComponentModel.DescriptionAttribute>().First().Description,
                Tag = e, AutoSize = true, Location = new Point(6, 6 + i * 24)
            }).ToArray();
            _Du.Location = new Point(110, 80);
            _Au.Location = new Point(220, 80);
            // The day count takes the place of the first date picker, and only one of the two is
            // made visible.
            _Jours.Location = new Point(110, 80);
            _Filtre.FilterQuery("FROM bon");
            _GroupeFiltre.SetBounds(6, 112, 380, 70);
            _GroupeFiltre.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(_Etats);
            Controls.AddRange(new Control[] { _LabelPeriode, _Du, _Au, _Jours, _GroupeFiltre });
            MajPanneau();
        }

        private void MajPanneau()
        {
            // A new panel replaces the old one so it shows the filter currently held by _Filtre.
            _GroupeFiltre.Controls.Clear();
            _Panneau = new PanneauFiltre(_Filtre) { Dock = DockStyle.Fill };
            _GroupeFiltre.Controls.Add(_Panneau);
        }

        // En tâche planifiée, la période est relative à chaque exécution.
        public void CronTaskMode()
        {
            _CronMode = true;
            _Du.Visible = _Au.Visible = false;
            _Jours.Visible = true;
            _LabelPeriode.Text = "Jours avant l'exécution";
        }

        public FilterComponent GetSelectedFilter()
        {
            // Pushes the panel's pending input into _Filtre before the caller reads its XML.
            _Panneau.Appliquer();
            return _Filtre;
        }

        public void SaveTo(CronArgsBon Args)
        {
            // ORs the tags of the checked boxes; with none checked, Etats becomes 0.
            Args.Etats = _Etats.Where(c => c.Checked).Aggregate((CronArgsBon.EtatsBon)0, (a, c) => a | (CronArgsBon.EtatsBon)c.Tag);
            // Outside scheduled mode Jours is saved as 0, which CronArgsBon reads as "use Du..Au".
            Args.Jours = _CronMode ? (int)_Jours.Value : 0;
            // Only the date part is kept; the time of day is dropped.
            Args.Du = _Du.Value.Date;
            Args.Au = _Au.Value.Date;
            Args.XMLFilter = GetSelectedFilter().XMLFilter;
        }

        public void LoadFrom(CronArgsBon Args)
        {
            foreach (VCheckBox c in _Etats)
                c.Checked = (Args.Etats & (CronArgsBon.EtatsBon)c.Tag) != 0;
            // A count of 0 leaves the control at its current value (7 at start). Counts above 3660
            // are cut to the maximum.
            if (Args.Jours > 0)
                _Jours.Value = Math.Min(Args.Jours, _Jours.Maximum);
            _Du.Value = Args.Du;
            _Au.Value = Args.Au;
            _Filtre.XMLFilter = Args.XMLFilter;
            MajPanneau();
        }
    }
}
