using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvForm;
using CronDesigner;
using CronDesigner.CronTabConfControls;
using IOLicence;
using LienSGBDM;
using ManagedReports.Cron;
using norroZo.Parametre;
using norroZo.Utilitaire;
using piu_GestionStock.Metier;
using PlugIns;
using RenviNex.Utilitaire.TacheCron;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Tâches automatisées (002) : fiche crontab par RepDaemon, éditeurs d'arguments, options d'étiquettes, droits.
    public class CronDesignerTests : IClassFixture<PolarisFixture>
    {
        public class TacheBons : CronTacheWithArgs<CronArgsBon> { }

        private readonly PolarisFixture F;
        public CronDesignerTests(PolarisFixture F) { this.F = F; }

        private static bool Ecran => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));

        private static string AllerRetour(ICronConfControl Editeur, string Xml)
        {
            Editeur.LoadFromString(Xml);
            return Editeur.SaveToString();
        }

        [Fact]
        public void Les_editeurs_relisent_les_arguments_qu_ils_ecrivent()
        {
            if (!Ecran)
                return;
            string ctrl = new CronArgsCtrlRep { TypeCtrl = CronArgsCtrlRep.TypeCtrlRep.PauseDownload }.ToXml();
            Assert.Equal(ctrl, AllerRetour(new ArgsCtrlRepConf(), ctrl));
            CronReportOptions sortie = new CronReportOptions { Methods = SendWorkMethods.Email | SendWorkMethods.File, Email = "a@b.c", Filename = "r.pdf", Format = "csv",
                XMLFilter = "<filters><filter name=\"magasin\"><v mode=\"Include\">3</v></filter></filters>" };
            string brouillard = new CronArgsBrouillard { Options = CronArgsBrouillard.BrouillardOptions.ParCaisse | CronArgsBrouillard.BrouillardOptions.DetailVentes,
                FeuilleJournee = true, XMLFilters = sortie.XMLFilter, ReportOptions = sortie }.ToXml();
            Assert.Equal(brouillard, AllerRetour(new ArgsBrouillardConf(), brouillard));
            CronArgsBon bon = new CronArgsBon { Etats = CronArgsBon.EtatsBon.Perimes, Jours = 30, XMLFilter = sortie.XMLFilter, ReportOptions = sortie };
            string xml = AllerRetour(new ArgsBonsConf(), bon.ToXml());
            CronArgsBon relu = SerializableXml<CronArgsBon>.LoadFromXML(xml);
            Assert.Equal(new object[] { bon.Etats, 30, sortie.XMLFilter, "a@b.c", sortie.Methods }, new object[] { relu.Etats, relu.Jours, relu.ReportOptions.XMLFilter, relu.ReportOptions.Email, relu.ReportOptions.Methods });
        }

        [Fact]
        public void CronTabRecord_ecrit_la_tache_et_ses_arguments_par_RepDaemon()
        {
            if (!Ecran)
                return;
            F.Sql("INSERT INTO rep_replicateur (no_rep_replicateur, url, port) VALUES (12, '127.0.0.1', 7200) ON CONFLICT DO NOTHING");
            global::Polaris.Program.Connecte(F.Poste("16384"));
            PluginCronTache type = PluginManager.DefaultManager.SearchCronTaskByEntryName("Polaris.Tests|" + typeof(TacheBons).FullName);
            Assert.Equal(typeof(ArgsBonsConf), CronTabRecord.EditeurDe(type));
            CronArgsBon args = new CronArgsBon { Jours = 3, ReportOptions = new CronReportOptions { Filename = "bons.pdf" } };
            CronTabRecord fiche = new CronTabRecord();
            fiche.SetPreRecordedParams(type, args.ToXml());
            CronTache t = fiche.Tache();
            F.Job(PolarisFixture.NewJob(t.InstructionSave()));
            string no = Convert.ToString(F.Sql("SELECT no_crontab FROM crontab WHERE libelle = 'tachebons'"));
            CronArgsBon relu = SerializableXml<CronArgsBon>.LoadFromXML(Convert.ToString(F.Sql("SELECT args FROM crontab WHERE no_crontab = '" + no + "'")));
            Assert.Equal(new object[] { 3, "bons.pdf", "16384", "12" }, new object[] { relu.Jours, relu.ReportOptions.Filename,
                F.Sql("SELECT no_profil FROM crontab WHERE no_crontab = '" + no + "'"), F.Sql("SELECT no_rep_replicateur FROM crontab WHERE no_crontab = '" + no + "'") });
            // rouverte et fermée sans changement, une seconde plus tard : rien à confirmer
            CronTabRecord ouverte = new CronTabRecord();
            using (VForm w = ouverte.CreateRecordWindow(null))
            {
                ouverte.LoadData(no);
                for (DateTime fin = DateTime.Now.AddSeconds(15); !w.Visible && DateTime.Now < fin; System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                Assert.True(w.Visible);
                System.Threading.Thread.Sleep(1000);
                Assert.False(ouverte.ContainHasBeenModified());
            }
            // la tâche d'un autre profil, sans destinataire : son éditeur reçoit le profil de la tâche
            F.Sql($"UPDATE crontab SET no_profil = '20012', args = '{args.ToXml().Replace("'", "''")}' WHERE no_crontab = '{no}'");
            CronTabRecord autre = new CronTabRecord();
            using (VForm w = autre.CreateRecordWindow(null))
            {
                autre.LoadData(no);
                for (DateTime fin = DateTime.Now.AddSeconds(15); !w.Visible && DateTime.Now < fin; System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                Assert.Equal("20012", SerializableXml<CronArgsBon>.LoadFromXML(autre.Tache().Config).ReportOptions.Destinataires);
            }
        }

        [Fact]
        public void Les_options_d_etiquettes_sont_sauvees_dans_les_parametres_du_profil()
        {
            global::Polaris.Program.Connecte(F.Poste("16384"));
            MetierParametre p = (MetierParametre)Parametre.CurrentUser.Params;
            p.SetValue("etq_conf_cutmarque", true);
            p.SetValue("etq_conf_nopage", true);
            p.SetValue("etq_conf_sort", "marque,prix");
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment()))
                p.Sauvegarde(ctx, true);
            Assert.Equal("1", F.Sql("SELECT valeur FROM params_profil WHERE no_profil = 16384 AND nom = 'etq_conf_cutmarque'"));
            global::Polaris.Program.Connecte(F.Poste("16384"));
            EditionsSpec.Etiquettes.ParamsEtiqEdit e = new EditionsSpec.Etiquettes.ParamsEtiqEdit(Parametre.CurrentUser.Params);
            Assert.True(e.CutAtMarque);
            Assert.Equal(RepCommon.PlancheEtiquettesOptions.NoPageNumber, e.PlancheOptions);
            Assert.Equal("marque,prix", e.StringTri);
            // sans pagination enregistrée, la case « Faire figurer la pagination » est décochée
            if (Ecran)
                using (CronDesigner.LocalControls.EtqPrintOptions o = new CronDesigner.LocalControls.EtqPrintOptions())
                    Assert.False(((CheckBox)o.Controls.Find("vCheckBoxPagination", true)[0]).Checked);
        }

        [Fact]
        public void Les_fenetres_de_taches_sont_au_menu_et_leurs_boutons_suivent_les_droits()
        {
            global::Polaris.Program.Connecte(F.Poste("16384"));
            string[] menus = PluginManager.DefaultManager.GetEntries(SGBDM.Replicateur.CurrentRights).Select(e => e.MenuPath).ToArray();
            Assert.Contains("&Système|Tâches automatisées du &système", menus);
            Assert.Contains("&Système|&Mes tâches automatisées", menus);
            if (!Ecran)
                return;
            foreach (CSTRights droits in new[] { CSTRights.Tous, CSTRights.CST_DROIT_LECTURE })
            {
                SGBDM.Replicateur.CurrentRights = new Rights { Masque = droits };
                using (GeneralCronTab w = new GeneralCronTab())
                {
                    w.Show();
                    Application.DoEvents();
                    Func<string, bool> visible = n => ((Control)typeof(Templates.ManagingWindow).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w)).Visible;
                    Assert.Equal(droits == CSTRights.Tous, visible("vButtonCreate"));
                    Assert.Equal(droits == CSTRights.Tous, visible("vButtonDelete"));
                    w.Close();
                }
            }
        }
    }
}
