/*
 * Date picker whose Date property is clamped to the allowed range, with an optional lower bound
 * and a switch between the short date format and a custom one. Month-year mode sets a month
 * format, and every value change is also raised as DataChanged.
 */
using System;
using System.Windows.Forms;

namespace AvForm
{
    // Saisie d'une date (ou d'un mois si MoisAnnee) avec borne basse facultative.
    public class AvDate : DateTimePicker
    {
        public event EventHandler DataChanged;

        private DateTime? _DateMin;
        private bool _MoisAnnee;

        public AvDate()
        {
            Format = DateTimePickerFormat.Short;
        }

        public DateTime Date
        {
            get { return Value; }
            // Clamping avoids the exception DateTimePicker throws for a value outside
            // MinDate..MaxDate. For example, with DateMin set to 1 March, a February date becomes
            // 1 March.
            set { Value = value < MinDate ? MinDate : value > MaxDate ? MaxDate : value; }
        }

        public DateTime? DateMin
        {
            get { return _DateMin; }
            set
            {
                _DateMin = value;
                // Null puts back the widest lower limit the control supports.
                MinDate = value ?? DateTimePicker.MinimumDateTime;
            }
        }

        public string FormatDate
        {
            get { return Format == DateTimePickerFormat.Custom ? CustomFormat : ""; }
            set
            {
                CustomFormat = value;
                // An empty or null format returns to the short date format.
                Format = string.IsNullOrEmpty(value) ? DateTimePickerFormat.Short : DateTimePickerFormat.Custom;
            }
        }

        public bool MoisAnnee
        {
            get { return _MoisAnnee; }
            set
            {
                _MoisAnnee = value;
                // The month-year format is applied only when no custom format is set; an existing
                // custom format is kept.
                if (value && FormatDate == "")
                    FormatDate = "MMMM yyyy";
            }
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            if (DataChanged != null)
                DataChanged(this, e);
        }
    }
}
