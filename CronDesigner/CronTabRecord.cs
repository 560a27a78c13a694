using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using CronDesigner.CronTabConfControls;
using LienSGBDM;
using ManagedReports.Cron;
using norroZo.Utilitaire;
using piu_GestionStock.Metier;
using RenviNex.Replication;
using RenviNex.Utilitaire.TacheCron;
using RepGestionSQL;
using TemplateRecord;
using ZalvarenControl;

namespace CronDesigner
{
    // Fiche d'une tâche planifiée (table crontab) : libellé, opération, service, planification, options et,
    // si l'opération a un éditeur (ICronConfControl), ses arguments (crontab.args). Écrite par le service de réplication.
    public class CronTabRecord : RecordSQLObject
    {
        // Éditeur des arguments selon leur type (le TypeConf d'une tâche CronTacheWithArgs<TypeConf>).
        public static readonly Dictionary<Type, Type> Editeurs = new Dictionary<Type, Type>
        {
            { typeof(CronArgsBon), typeof(ArgsBonsConf) },
            { typeof(CronArgsBrouillard), typeof(ArgsBrouillardConf) },
            { typeof(CronArgsCtrlRep), typeof(ArgsCtrlRepConf) },
            { typeof(ralrifen_GestionStock.Utilitaire.SMSAutoOptions), typeof(Mailing.AutoSMS) }
        };

        private class Service
        {
            public string No, Texte;
            public override string ToString() { return Texte; }
        }

        private static readonly string[] _Planif = { "Minutes", "Heures", "Jours du mois", "Jours de semaine", "Mois", "Années" };
        private readonly VTextBox _Libelle = new VTextBox();
        private readonly VComboBox _Operation = new VComboBox();
        private readonly VComboBox _Service = new VComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly VTextBox[] _Dates = new VTextBox[6];
        private readonly VTextBox _SendReportTo = new VTextBox();
        private readonly AvControl.ControlListSansOrdre _Options = new AvControl.ControlListSansOrdre();
        private readonly VPanel _PanneauEditeur = new VPanel { AutoScroll = true };
        private ICronConfControl _Editeur;
        private string _Args = "";
        private string _NoProfil = Parametre.CurrentUser.No_Profil;
        private readonly DateTime _Ouverture = DateTime.Now; // dates d'exécution écrites par la fiche : fixes, une fiche inchangée redonne les mêmes instructions

        public CronTabRecord()
        {
            IdTable = "ct.no_crontab";
            SqlSelect = "ct.libelle, ct.operation, ct.args, ct.options, ct.no_rep_replicateur, ct.no_profil, ct.send_report_to, "
                + "ct.minutes, ct.heures, ct.jom, ct.jos, ct.mois, ct.annee FROM crontab AS ct";
            Size = new Size(760, 700);
            ParentResizable = true;
            Func<string, int, int, Control> etiquette = (t, x, y) => new VLabel { Text = t, AutoSize = true, Location = new Point(x, y + 3) };
            Controls.Add(etiquette("Nom de la tâche :", 8, 8));
            _Libelle.SetBounds(130, 8, 300, 21);
            Controls.Add(etiquette("Opération :", 8, 34));
            _Operation.SetBounds(130, 34, 300, 21);
            Controls.Add(etiquette("Service :", 8, 60));
            _Service.SetBounds(130, 60, 300, 21);
            Controls.Add(etiquette("Rapport à :", 8, 86));
            _SendReportTo.SetBounds(130, 86, 300, 21);
            for (int i = 0; i < _Dates.Length; i++)
            {
                Controls.Add(etiquette(_Planif[i], 8 + i * 84, 112));
                _Dates[i] = new VTextBox { Text = i < 2 ? "0" : "*" };
                _Dates[i].SetBounds(8 + i * 84, 134, 64, 21);
            }
            _Options.Title = "Options";
            _Options.SetDatas(Enum.GetValues(typeof(CronTabOptions)).Cast<CronTabOptions>().Distinct().Where(o => o != CronTabOptions.NonUsed1));
            _Options.RawValue = new object[] { CronTabOptions.SendOnlyWhenError, CronTabOptions.OSDInform };
            _Options.SetBounds(516, 8, 236, 150);
            _Options.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _PanneauEditeur.SetBounds(0, 164, 760, 536);
            _PanneauEditeur.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { _Libelle, _Operation, _Service, _SendReportTo, _Options, _PanneauEditeur });
            Controls.AddRange(_Dates);
            _Operation.TextChanged += delegate { ChoisitEditeur(); };
            if (!Parametre.Params.DesignMode && SGBDM.ListeConnexions.DbURL != null)
                ChargeListes();
        }

        protected override string GetSQLTableName()
        {
            return "crontab";
        }

        protected override string GetTitleOnCreate()
        {
            return "Nouvelle tâche automatisée";
        }

        protected override string GetTitleOnUpdate()
        {
            return "Tâche automatisée";
        }

        // Opérations déjà planifiées et services de réplication connus.
        private void ChargeListes()
        {
            List<string> operations = new List<string>();
            List<Service> services = new List<Service>();
            new SQLDirectReader(SGBDM.ListeConnexions, "SELECT DISTINCT operation FROM crontab WHERE operation <> '' ORDER BY operation").OnData((r, res) =>
            {
                while (res.DataReader.Read())
                    operations.Add(res.DataReader.GetString(0));
            }).Execute();
            new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_rep_replicateur, url, port FROM rep_replicateur WHERE quarantaine = 0 ORDER BY no_rep_replicateur").OnData((r, res) =>
            {
                while (res.DataReader.Read())
                    services.Add(new Service { No = Convert.ToString(res.DataReader.GetValue(0)), Texte = res.DataReader.GetValue(1) + " : " + res.DataReader.GetValue(2) });
            }).Execute();
            _Operation.Items.AddRange(operations.ToArray());
            _Service.Items.AddRange(services.ToArray());
            if (_Service.Items.Count > 0)
                _Service.SelectedIndex = 0;
        }

        public static string EntryName(PlugIns.PluginCronTache Tache)
        {
            return Tache.CallEntry.Assembly.GetName().Name + "|" + Tache.CallEntry.FullName;
        }

        // Type de l'éditeur des arguments d'une tâche : selon le TypeConf de sa classe CronTacheWithArgs<TypeConf>.
        public static Type EditeurDe(PlugIns.PluginCronTache Tache)
        {
            for (Type t = Tache == null ? null : Tache.CallEntry; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CronTacheWithArgs<>))
                    return Editeurs.TryGetValue(t.GetGenericArguments()[0], out Type e) ? e : null;
            return null;
        }

        // Tâche d'un module : son opération et ses arguments sont posés d'avance.
        public void SetPreRecordedParams(PlugIns.PluginCronTache CronType, string XmlArgs)
        {
            _Args = XmlArgs ?? "";
            _Editeur = null;
            _Operation.Text = EntryName(CronType);
            _Libelle.Text = CronType.Name;
            ChoisitEditeur();
        }

        private void ChoisitEditeur()
        {
            Type e = EditeurDe(PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName(_Operation.Text));
            if (_Editeur != null && _Editeur.GetType() == e)
                return;
            _PanneauEditeur.Controls.Clear();
            _Editeur = e == null ? null : (ICronConfControl)Activator.CreateInstance(e);
            if (_Editeur == null)
                return;
            _PanneauEditeur.Controls.Add((Control)_Editeur);
            _Editeur.LoadFromString(_Args);
            _Editeur.PostData(_NoProfil);
        }

        protected override void ReceiptSQLData(string[] SqlDatas)
        {
            _Libelle.Text = SqlDatas[0];
            _Args = SqlDatas[2];
            _NoProfil = SqlDatas[5];
            _Editeur = null;
            _Operation.Text = SqlDatas[1];
            ChoisitEditeur();
            CronTabOptions o = (CronTabOptions)int.Parse(SqlDatas[3]);
            _Options.RawValue = Enum.GetValues(typeof(CronTabOptions)).Cast<CronTabOptions>().Where(f => (o & f) != 0).Cast<object>().ToArray();
            _Service.SelectedItem = _Service.Items.Cast<Service>().FirstOrDefault(x => x.No == SqlDatas[4]);
            _SendReportTo.Text = SqlDatas[6];
            for (int i = 0; i < _Dates.Length; i++)
                _Dates[i].Text = SqlDatas[7 + i];
        }

        // La tâche telle que saisie ; ses arguments viennent de l'éditeur s'il y en a un.
        public CronTache Tache()
        {
            CronTache t = new CronTache
            {
                NoTache = IsInCreation ? "" : Convert.ToString(_Reference),
                NoProfil = _NoProfil,
                NoReplicateur = _Service.SelectedItem == null ? "" : ((Service)_Service.SelectedItem).No,
                Libelle = _Libelle.Text,
                SendReportTo = _SendReportTo.Text,
                PluginEntryName = _Operation.Text,
                Flags = _Options.RawValue.Cast<CronTabOptions>().Aggregate((CronTabOptions)0, (a, f) => a | f),
                Config = _Editeur == null ? _Args : _Editeur.SaveToString()
            };
            t.SetDateString(_Dates[0].Text, _Dates[1].Text, _Dates[2].Text, _Dates[3].Text, _Dates[4].Text, _Dates[5].Text);
            return t;
        }

        protected override bool CheckData()
        {
            string erreur = _Libelle.Text.Trim() == "" ? "Donnez un nom à la tâche."
                : _Operation.Text.Trim() == "" ? "Choisissez l'opération de la tâche."
                : _Service.SelectedItem == null ? "Choisissez le service qui exécute la tâche." : null;
            if (erreur != null)
                MessageBox.Show(FindForm(), erreur, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return erreur == null;
        }

        protected override Instruction InstructionAdd()
        {
            return Tache().InstructionSave(_Ouverture);
        }

        protected override Instruction InstructionUpdate(string reference)
        {
            return Tache().InstructionSave(_Ouverture);
        }

        // Comme CronTache.Run pour DeleteAfterExecution : la ligne est effacée (crontab n'a pas de quarantaine).
        protected override Instruction InstructionDelete(string reference, string Quarantaine)
        {
            return new RenviNex.Replication.InstructionDelete("crontab", reference);
        }
    }
}
