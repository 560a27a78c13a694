/*
 * Builds Browse lists, record forms and a managing window directly, with no database, and checks
 * what they produce: the SQL text, the row display and the selection, the record form created from
 * a type name, and button visibility driven by rights. FicheTest stores the browse context it is
 * handed. Gestion reads the create and delete buttons' visibility and the browse list of
 * Templates.ManagingWindow. The rights test replaces the static SGBDM.Replicateur.CurrentRights
 * and restores it in finally, because other tests read that same value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using LienSGBDM;
using Listes;
using TemplateRecord;
using Xunit;

namespace Polaris.Tests
{
    // Règles de Polaris.UI et TemplateRecord ; WinForms sous Mono demande un affichage : sans DISPLAY, rien n'est vérifié.
    public class PolarisUITests
    {
        private static bool Affichage => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));

        public class FicheTest : RecordObjectControl
        {
            public object Contexte;
            public override void SetBrowseContext(object Data) { Contexte = Data; }
        }

        class Gestion : Templates.ManagingWindow
        {
            public bool Creer => vButtonCreate.Visible;
            public bool Supprimer => vButtonDelete.Visible;
            public Browse.Browse Liste => browse;
        }

        [Fact]
        public void Browse_construit_son_SQL()
        {
            if (!Affichage)
                return;
            // The expected text shows the order of assembly: the reference field first, then each
            // column's ChampSQL as written (one column may hold several fields, as "r.url, r.port"
            // does), then SqlAddColSelect, then FROM SqlAddTable and WHERE SqlAddWhere.
            Browse.Browse b = new Browse.Browse { SqlChampDeReference = "ct.no_crontab", SqlAddTable = "crontab AS ct", SqlAddColSelect = "''", SqlAddWhere = "ct.no_profil = '1'" };
            b.Columns.Add(new Browse.BrowseColumnHeader { ChampSQL = "r.url, r.port" });
            b.Columns.Add(new Browse.BrowseColumnHeader { ChampSQL = "SDIV(SUM(d.pvt), COUNT(e.date_vte))" });
            Assert.Equal("SELECT ct.no_crontab, r.url, r.port, SDIV(SUM(d.pvt), COUNT(e.date_vte)), '' FROM crontab AS ct WHERE ct.no_profil = '1'", b.GetSqlQuery());
            // The values follow the query order. 7 is the reference number; "localhost" and 7200
            // fill the first column and are shown joined by a space; 3m fills the second column;
            // the trailing 1 is the extra select value that GetCustomData(0) reads back.
            b.Remplit(new List<object[]> { new object[] { 7L, "localhost", 7200, 3m, 1 } });
            Assert.Equal("localhost 7200", b.Items[0].data[0].Text);
            b.Items[0].Selected = true;
            // The selected row's reference number comes back as text.
            Assert.Equal(new[] { "7" }, b.GetSelectedNoInterne());
            Assert.Equal(1, b.GetCustomData(0));
        }

        [Fact]
        public void Browse_ouvre_TypeFormSaisie_par_reflexion()
        {
            if (!Affichage)
                return;
            // TypeFormSaisie holds an assembly-qualified type name, so NewRecord can create
            // FicheTest by reflection, and the BrowseContext reaches it through SetBrowseContext.
            Browse.Browse b = new Browse.Browse { TypeFormSaisie = typeof(FicheTest).AssemblyQualifiedName, BrowseContext = "ctx" };
            IBrowseRecordFormTemplate fiche = b.NewRecord();
            Assert.IsType<FicheTest>(fiche);
            Assert.Equal("ctx", ((FicheTest)fiche).Contexte);
            // CreateRecordWindow wraps the form in a RecordStdObjectContainer, and GetWindow
            // returns that same instance afterwards.
            VForm w = fiche.CreateRecordWindow(null);
            Assert.IsType<RecordStdObjectContainer>(w);
            Assert.Same(w, fiche.GetWindow());
            w.Dispose();
        }

        [Fact]
        public void Un_droit_manquant_cache_les_boutons()
        {
            if (!Affichage)
                return;
            Rights avant = SGBDM.Replicateur.CurrentRights;
            try
            {
                // The global mask lacks CST_DROIT_CREATION, so the create button stays hidden even
                // though the window asks for it, while delete, granted by both, is shown. Setting
                // Rights to GestionPub afterwards hides delete as well.
                SGBDM.Replicateur.CurrentRights = new Rights { Masque = CSTRights.CST_DROIT_LECTURE | CSTRights.CST_DROIT_ENLEVER };
                using (Gestion g = new Gestion { Rights = CSTRights.CST_DROIT_LECTURE | CSTRights.CST_DROIT_CREATION | CSTRights.CST_DROIT_ENLEVER })
                {
                    g.Liste.ActiveLecture = false;
                    g.Show();
                    Assert.False(g.Creer);
                    Assert.True(g.Supprimer);
                    g.Rights = CSTRights.GestionPub;
                    Assert.False(g.Supprimer);
                }
            }
            finally
            {
                SGBDM.Replicateur.CurrentRights = avant;
            }
        }
    }
}
