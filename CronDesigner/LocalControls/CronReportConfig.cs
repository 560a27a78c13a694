/*
 * Edits how a scheduled task delivers its report: four send channels, each with a checkbox that
 * enables its destination box, plus a format list and a filter over the query given to
 * ChangeFilterQuery. The Value property converts between these controls and a CronReportOptions,
 * returning null when no channel is ticked; setting null clears every channel while keeping the
 * file name and giving the owner profile as recipient. Boolean properties hide the file name,
 * format or filter parts. ReportFilterComponent lets a caller copy another filter's XML into this
 * one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Filters;
using Listes.Extraction;
using ManagedReports.Cron;
using RenviNex.Utilitaire.TacheCron;
using ZalvarenControl;

namespace CronDesigner.LocalControls
{
    // Filtre d'un rapport planifié, qui peut reprendre celui d'une autre extraction.
    public class ReportFilterComponent : FrontEndFilterComponent
    {
        public void MakeSameExtractionThan(FilterComponent Source)
        {
            // A null source clears the filter.
            XMLFilter = Source == null ? "" : Source.XMLFilter;
        }
    }

    // Sortie du rapport d'une tâche planifiée : voies d'envoi et destinations, format, filtre (Value).
    public class CronReportConfig : VUserControl
    {
        /// <summary>
        /// Index i here matches _Cases[i], _Destinations[i] and the help texts: 0 is the file name,
        /// 1 the URL, 2 the e-mail addresses, 3 the internal-message recipients.
        /// </summary>
        private static readonly SendWorkMethods[] _Voies = { SendWorkMethods.File, SendWorkMethods.FTP, SendWorkMethods.Email, SendWorkMethods.IMsg };
        private readonly VCheckBox[] _Cases = new VCheckBox[_Voies.Length];
        private readonly VTextBox[] _Destinations = new VTextBox[_Voies.Length];
        private readonly VLabel _LabelFormat = new VLabel { Text = "Format du rapport :", AutoSize = true };
        private readonly VComboBox _Format = new VComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly VGroupBox _GroupeFiltre = new VGroupBox { Text = "Filtre du rapport" };
        private readonly ReportFilterComponent _Filtre = new ReportFilterComponent();
        private PanneauFiltre _Panneau;
        private bool _SaisieFilename = true;
        private string _NoProfil = "";

        public string CustomReportXMLOptions { get; set; } = "";

        public CronReportConfig()
        {
            string[] aides = { "Nom du fichier sur le serveur", "ftp://, sftp:// ou imap://utilisateur@hôte/dossier", "Adresses électroniques (séparées par ;)", "Numéros de profil destinataires (séparés par ;)" };
            for (int i = 0; i < _Voies.Length; i++)
            {
                FieldInfo f = typeof(SendWorkMethods).GetField(_Voies[i].ToString());
                // Each row is 50 pixels high and labelled with the channel's Description
                // attribute.
                _Cases[i] = new VCheckBox { Text = f.GetCustomAttribute<DescriptionAttribute>().Description, AutoSize = true, Location = new Point(6, 6 + i * 50) };
                _Destinations[i] = new VTextBox { TextInterieur = aides[i], Location = new Point(24, 28 + i * 50), Width = 360, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
                // Copying the box into a loop-local variable gives each handler its own box.
                // Capturing i would leave every handler reading i after the loop ended, which is
                // past the end of the array.
                VTextBox t = _Destinations[i];
                _Cases[i].CheckedChanged += (s, e) => t.Enabled = ((CheckBox)s).Checked;
                // All boxes start disabled because no channel is checked yet.
                t.Enabled = false;
                Controls.Add(_Cases[i]);
                Controls.Add(t);
            }
            _LabelFormat.Location = new Point(6, 210);
            _Format.SetBounds(120, 206, 100, 21);
            _Format.Items.AddRange(new object[] { "pdf", "csv", "html" });
            _Format.SelectedIndex = 0;
            _GroupeFiltre.SetBounds(6, 240, 380, 70);
            _GroupeFiltre.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { _LabelFormat, _Format, _GroupeFiltre });
            MajPanneau();
        }

        public string Filename
        {
            get { return _Destinations[0].Text; }
            set { _Destinations[0].Text = value ?? ""; }
        }

        public bool SaisieFilename
        {
            get { return _SaisieFilename; }
            // Hides only the file name box; the File checkbox stays visible.
            set { _SaisieFilename = _Destinations[0].Visible = value; }
        }

        public bool ReportFormatage
        {
            get { return _Format.Visible; }
            set { _Format.Visible = _LabelFormat.Visible = value; }
        }

        public bool ReportFilterActived
        {
            get { return _GroupeFiltre.Visible; }
            set { _GroupeFiltre.Visible = value; }
        }

        // Profil propriétaire de la tâche : destinataire par défaut de la messagerie interne.
        public void PostData(string NoProfil)
        {
            _NoProfil = NoProfil ?? "";
            // The profile is written only into an empty recipient box, so recipients already
            // loaded are kept.
            if (_Destinations[3].Text == "")
                _Destinations[3].Text = _NoProfil;
        }

        public void ChangeFilterQuery(string Query)
        {
            _Filtre.FilterQuery(Query);
        }

        public ReportFilterComponent GetFilterComponent()
        {
            // Applies the panel's pending input before the filter is returned.
            _Panneau.Appliquer();
            return _Filtre;
        }

        private void MajPanneau()
        {
            _GroupeFiltre.Controls.Clear();
            _Panneau = new PanneauFiltre(_Filtre) { Dock = DockStyle.Fill };
            _GroupeFiltre.Controls.Add(_Panneau);
        }

        // Sortie choisie ; null sans aucune voie d'envoi.
        public CronReportOptions Value
        {
            get
            {
                // Methods starts at 0 and gains one flag per checked box; File and Email checked
                // gives File | Email.
                CronReportOptions v = new CronReportOptions { Methods = 0 };
                for (int i = 0; i < _Voies.Length; i++)
                    if (_Cases[i].Checked)
                        v.Methods |= _Voies[i];
                // With no channel ticked, no other field is read and the result is null.
                if (v.Methods == 0)
                    return null;
                v.Filename = Filename;
                v.Url = _Destinations[1].Text;
                v.Email = _Destinations[2].Text;
                v.Destinataires = _Destinations[3].Text;
                v.Format = (string)_Format.SelectedItem;
                v.CustomReportXMLOptions = CustomReportXMLOptions;
                v.XMLFilter = GetFilterComponent().XMLFilter;
                return v;
            }
            set
            {
                // For null, defaults keep the current file name, put the owner profile in the
                // recipients and leave Methods at 0, so every checkbox is cleared.
                CronReportOptions v = value ?? new CronReportOptions { Filename = Filename, Destinataires = _NoProfil };
                for (int i = 0; i < _Voies.Length; i++)
                    _Cases[i].Checked = (v.Methods & _Voies[i]) != 0;
                Filename = v.Filename;
                _Destinations[1].Text = v.Url;
                _Destinations[2].Text = v.Email;
                _Destinations[3].Text = v.Destinataires;
                _Format.SelectedItem = v.Format;
                CustomReportXMLOptions = v.CustomReportXMLOptions;
                _Filtre.XMLFilter = v.XMLFilter;
                // The panel is rebuilt after the filter XML is replaced.
                MajPanneau();
            }
        }
    }
}
