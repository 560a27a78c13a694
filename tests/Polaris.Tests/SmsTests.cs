using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using Mailing;
using norroZo.Utilitaire;
using Polaris;
using ralrifen_GestionStock.Metier.Client;
using ralrifen_GestionStock.Utilitaire;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Le stand-in comm-api sur un port libre ; SendSMS.CommApiUrl pointe dessus.
    public class CommApiFixture : IDisposable
    {
        private readonly Process _Stub;
        public readonly string Url;

        public CommApiFixture()
        {
            // Binding port 0 on loopback and stopping the listener straight away yields a port
            // number the stub can then bind to.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            _Stub = Process.Start(new ProcessStartInfo("python3", Path.Combine(RepDaemonBase.Depot(), "stubs", "commapi", "commapi.py") + " --port " + Url.Split(':')[2]) { UseShellExecute = false });
            // The stub is polled at most 50 times, 100 ms apart (about 5 seconds). The first
            // request that succeeds both ends the wait and sets the credit to 0.
            for (int i = 0; i < 50; i++)
                try { new WebClient().DownloadString(Url + "/test/credit?login=&credit=0"); break; }
                catch (WebException) { System.Threading.Thread.Sleep(100); }
        }

        /// <summary>
        /// The credit is posted as a form body with an empty login, the same shape the startup
        /// probe sends as a query string.
        /// </summary>
        public void Credit(int Credit) => new WebClient().UploadString(Url + "/test/credit", "login=&credit=" + Credit);

        public void Dispose() => _Stub.Kill();
    }

    // Écrans SMS (003) : saisie, confirmation d'envoi, compte, numéros invalides, expéditeur, envoi automatique.
    public class SmsTests : IClassFixture<MailingFixture>, IClassFixture<CommApiFixture>
    {
        private readonly MailingFixture F;
        private readonly CommApiFixture Api;
        /// <summary>
        /// Tests that open forms check this and return without asserting anything when there is no
        /// X display.
        /// </summary>
        private static bool Ecran => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
        private readonly List<string> _Boites = new List<string>();

        public SmsTests(MailingFixture F, CommApiFixture Api)
        {
            this.F = F;
            this.Api = Api;
            // CommApiUrl is static, so every test instance sets it again to the running stub's
            // address.
            SendSMS.CommApiUrl = Api.Url;
        }

        [Fact]
        public void Regles_longueur_parties_et_jeu_GSM()
        {
            // 160 characters fit in one SMS, and each further part carries 153, as in GSM 7-bit
            // concatenation. 161 needs 2 parts, and 307 exceeds 2 × 153 = 306 so it needs 3.
            Assert.Equal(1, MetierMailing.PointParSMS(new string('a', 160)));
            Assert.Equal(2, MetierMailing.PointParSMS(new string('a', 161)));
            Assert.Equal(3, MetierMailing.PointParSMS(new string('a', 307)));
            // charset is a private const, so reflection reads it with GetRawConstantValue rather
            // than GetValue.
            string gsm = (string)typeof(vSaisieSMS).GetField("charset", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            Assert.True("+§@£ÄÖÑÜ¿0aZ".All(gsm.Contains));
            // Characters such as brackets, braces, tilde, caret, backslash, pipe and € must be
            // missing from the accepted set.
            Assert.False("[]{}~^\\|€ê".Any(gsm.Contains));
            // Nouveau and AttenteParametrage are two names for the same status value.
            Assert.Equal(SendSMS.StatutTravail.Nouveau, SendSMS.StatutTravail.AttenteParametrage);
            Assert.Equal("Attente", SendSMS.StatutTravail.AttenteValidation.ReturnDescription());
        }

        [Fact]
        public void Options_auto_relues_depuis_leur_XML()
        {
            SMSAutoOptions o = new SMSAutoOptions { TypeFiltre = 2, AutoSMS = true };
            o.GetMailingParams().SmsMessage = "Bonjour #Prenom#";
            o.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.TelPortable };
            SMSAutoOptions r = SerializableXml<SMSAutoOptions>.LoadFromXML(o.ToXml());
            Assert.Equal(2, r.TypeFiltre);
            Assert.True(r.AutoSMS);
            Assert.Equal("Bonjour #Prenom#", r.GetMailingParams().SmsMessage);
            Assert.Equal(new[] { MetierMailing.TypeEnvoi.TelPortable }, r.GetMailingParams().Methods);
            // SupportEnvoie was never set and must come back false after the XML round-trip.
            Assert.False(r.SupportEnvoie);
        }

        /// <summary>
        /// Find searches child controls recursively and the first match is taken. A missing name
        /// throws at the [0] index.
        /// </summary>
        private T Ctl<T>(Control c, string Nom) where T : Control => (T)c.Controls.Find(Nom, true)[0];

        // Les boîtes de message, même dans une boucle modale, reçoivent _Reponse ; leurs titres vont dans _Boites.
        private DialogResult _Reponse = DialogResult.OK;
        /// <summary>
        /// A WinForms timer ticks on the UI thread, and a modal loop keeps pumping messages, so the
        /// timer still fires while a message box blocks the test. Setting DialogResult on a modal
        /// form closes it.
        /// </summary>
        private void Repondeur()
        {
            Timer t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // Only boxes still at DialogResult.None are picked, so a box that was answered but
                // has not yet closed is not recorded twice.
                foreach (Form b in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None).ToList())
                {
                    _Boites.Add(b.Text);
                    b.DialogResult = _Reponse;
                }
            };
            t.Start();
        }

        private void Attend(Func<bool> Condition)
        {
            // Application.DoEvents keeps forms and timers running while the test waits. The
            // assertion fails the test once 15 seconds have passed.
            for (DateTime fin = DateTime.Now.AddSeconds(15); !Condition(); System.Threading.Thread.Sleep(20))
            {
                Assert.True(DateTime.Now < fin, "attente dépassée");
                Application.DoEvents();
            }
        }

        private void Clic(Control c, string Bouton, Func<bool> Condition, DialogResult Reponse = DialogResult.OK)
        {
            // Clearing the titles before each click means the condition and the later assertions
            // only see boxes raised by this click.
            _Boites.Clear();
            _Reponse = Reponse;
            Ctl<Button>(c, Bouton).PerformClick();
            Attend(Condition);
        }

        [Fact]
        public void Envoi_confirme_apres_credit_compte_annulation_erreurs_et_expediteur()
        {
            if (!Ecran)
                return;
            Repondeur();
            Program.Connecte(F.Poste());
            // The mask grants sending, cancelling and unsubscribing, and it stays in force until
            // the rights check below replaces it.
            SGBDM.Replicateur.CurrentRights = new Rights { Masque = CSTRights.ENVOIE_SMS | CSTRights.Mailing_Annuler_Envoi | CSTRights.Desabo };
            ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment());
            SendSMS sms = new SendSMS(ctx);
            Api.Credit(0);

            SMSAutoOptions campagne = new SMSAutoOptions();
            using (SaisieSMS saisie = new SaisieSMS())
            {
                // MetierFiltreMailing is non-public, so reflection sets it. The assert after the
                // setter shows that SmsMessage writes through into this campaign's parameters.
                typeof(SaisieSMS).GetProperty("MetierFiltreMailing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(saisie, campagne);
                saisie.SmsMessage = "Soldes -20% ce week-end";
                Assert.Equal("Soldes -20% ce week-end", campagne.GetMailingParams().SmsMessage);
            }
            // la campagne enregistrée (tous les clients) part vers les portables valides : 1 et 42
            F.Sql("INSERT INTO membre (no_membre, nom, prenom, tel2) VALUES (42, 'Zeta', 'Z', '0698765432') ON CONFLICT DO NOTHING");
            MetierMailing m = new MetierMailing();
            m.SetMailingLibelle("Soldes");
            m.GetMailingParams().AllClient = true;
            m.Sauvegarde(ctx, false);
            SendSMS.Travail t = m.SetEnvoiPublicPostage(ctx, campagne.GetMailingParams().SmsMessage, false);

            Func<DemandeEnvoie> demande = () =>
            {
                DemandeEnvoie d = new DemandeEnvoie(t, sms);
                d.Show();
                Attend(() => Ctl<Control>(d, "vLabelCredit").Text.Contains("point"));
                // The planned credit is typed into the confirmation box, which the send button
                // presumably needs before it posts.
                Ctl<TextBox>(d, "vTextBox1").Text = t.credit_sms_prevu.ToString();
                return d;
            };
            DemandeEnvoie d1 = demande();
            Assert.Contains("2 point(s) SMS prémium(s) pour 2 client(s)", Ctl<Control>(d1, "vLabel1").Text);
            // le droit d'annuler ne suffit pas pour poster
            Rights droits = SGBDM.Replicateur.CurrentRights;
            SGBDM.Replicateur.CurrentRights = new Rights { Masque = CSTRights.Mailing_Annuler_Envoi };
            // With only the cancel right, the send button raises a box titled "Droits".
            Clic(d1, "vButtonTemplate2", () => _Boites.Count > 0);
            Assert.Equal(new[] { "Droits" }, _Boites);
            SGBDM.Replicateur.CurrentRights = droits;
            // With full rights but a credit of 0, the box is titled "Stop" and the job stays at
            // Nouveau.
            Clic(d1, "vButtonTemplate2", () => _Boites.Count > 0);
            Assert.Equal(new[] { "Stop" }, _Boites);
            Assert.Equal(SendSMS.StatutTravail.Nouveau, sms.SetObtenirTravail(ctx, t.id_travail).statut);
            d1.Close();

            // A credit of 5 covers the 2 points needed, so the send closes the dialog without any
            // box and the job reaches Termine.
            Api.Credit(5);
            DemandeEnvoie d2 = demande();
            Clic(d2, "vButtonTemplate2", () => d2.IsDisposed);
            Assert.Empty(_Boites);
            Assert.Equal(SendSMS.StatutTravail.Termine, sms.SetObtenirTravail(ctx, t.id_travail).statut);

            SendSMS.Travail t2 = sms.SetEnvoiPublicPostage(ctx, "Bis", "Encore", new System.Text.StringBuilder("0612345678;\n"), false);
            using (InformationSMS info = new InformationSMS())
            {
                info.Show();
                BrowseEnvoi envois = Ctl<BrowseEnvoi>(info, "browseEnvoi1");
                // The screen is ready once it lists both jobs and shows 3 points, which is the 5
                // credited minus the 2 spent.
                Attend(() => envois.Items.Count == 2 && Ctl<Control>(info, "vLabelCredit").Text.Contains("3 points"));
                envois.Items[1].Selected = true;
                // Answering Yes to the confirmation box must leave t2 in the Annule state.
                Clic(info, "vButton2", () => _Boites.Count > 0 && sms.SetObtenirTravail(ctx, t2.id_travail).statut == SendSMS.StatutTravail.Annule, DialogResult.Yes);
            }

            SendSMS.Travail t3 = sms.SetEnvoiPublicPostage(ctx, "Ter", "Essai", new System.Text.StringBuilder("0612345678;\nabc;\nxyz;\n"), true);
            using (ListeDesErreur erreurs = new ListeDesErreur(t3.id_travail))
            {
                erreurs.Show();
                ListView liste = Ctl<ListView>(erreurs, "bListeErreur");
                Attend(() => liste.Items.Count > 0);
                // The order of the list is not relied on, so the two invalid numbers are sorted
                // before comparing.
                Assert.Equal(new[] { "abc", "xyz" }, liste.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text).OrderBy(t => t));
                Assert.Equal("Le numéro de téléphone est invalide ou inconnu", liste.Items[0].SubItems[1].Text);
            }

            ChangeExpediteur exp = new ChangeExpediteur();
            exp.Show();
            Ctl<TextBox>(exp, "vExpediteur").Text = "Mon nom!";
            // "Mon nom!" is refused with a message box. "Boutique" is then accepted, which closes
            // the form without any box.
            Clic(exp, "vValider", () => _Boites.Count > 0);
            Ctl<TextBox>(exp, "vExpediteur").Text = "Boutique";
            Clic(exp, "vValider", () => exp.IsDisposed);
            Assert.Empty(_Boites);

            using (AutoSMS auto = new AutoSMS())
            {
                SMSAutoOptions o = new SMSAutoOptions { TypeFiltre = 2 };
                o.GetMailingParams().SmsMessage = "Joyeux anniversaire";
                o.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.TelPortable };
                auto.LoadFromString(o.ToXml());
                // The checkbox only becomes enabled after the loaded options have been applied, so
                // the test waits for that before ticking it.
                Attend(() => Ctl<CheckBox>(auto, "vCheckAutoSMS").Enabled);
                Ctl<CheckBox>(auto, "vCheckAutoSMS").Checked = true;
                SMSAutoOptions r = SerializableXml<SMSAutoOptions>.LoadFromXML(auto.SaveToString());
                Assert.Equal(2, r.TypeFiltre);
                Assert.True(r.AutoSMS);
                Assert.Equal("Joyeux anniversaire", r.GetMailingParams().SmsMessage);
            }
        }

        [Fact]
        public void Tache_AutoSMS_editee_par_AutoSMS_cree_la_campagne_anniversaire_du_jour()
        {
            // The task is looked up by its entry name, the plugin prefix "piu-Ventes|" followed by
            // the task type's full name.
            PlugIns.PluginCronTache type = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName("piu-Ventes|" + typeof(CronTacheAutoSMS).FullName);
            Assert.Equal(typeof(AutoSMS), CronDesigner.CronTabRecord.EditeurDe(type));
            Program.Connecte(F.Poste());
            if (Ecran)
                using (CronDesigner.CronTabRecord fiche = new CronDesigner.CronTabRecord())
                {
                    fiche.SetPreRecordedParams(type, "");
                    Assert.Single(fiche.Controls.Find("vCheckAutoSMS", true));
                }
            // Member 40 was born exactly 30 years before today. Member 41 was born one day later,
            // so its birthday is tomorrow.
            F.Sql("INSERT INTO membre (no_membre, nom, date_naissance) VALUES (40, 'Delta', '" + DateTime.Today.AddYears(-30).ToString("yyyy-MM-dd") + "'), (41, 'Epsilon', '" + DateTime.Today.AddYears(-30).AddDays(1).ToString("yyyy-MM-dd") + "') ON CONFLICT DO NOTHING");
            SMSAutoOptions o = new SMSAutoOptions { TypeFiltre = 1 };
            o.GetMailingParams().AllClient = true;
            o.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.TelPortable };
            CronTacheAutoSMS t = new CronTacheAutoSMS { Libelle = "Anniv", PluginEntryName = "piu-Ventes|" + typeof(CronTacheAutoSMS).FullName, Config = o.ToXml() };
            using (RenviNex.ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment(), "16384"))
            {
                // The string returned by Run must contain this code. CreeCampagne is then called
                // directly to build today's campaign.
                Assert.Contains("0x02000095", t.Run(ctx, "test")); // sans licence, Control refuse
                t.CreeCampagne(ctx, DateTime.Today);
            }
            // The campaign is named after the task label plus today's date, and only member 40
            // must be in it.
            Assert.Equal("40", Convert.ToString(F.Sql("SELECT string_agg(cm.no_membre::text, ',') FROM mailing JOIN mailingmembre cm USING(no_mailing) WHERE libelle = 'Anniv " + DateTime.Today.ToString("yyyy-MM-dd") + "'")));
        }
    }
}
