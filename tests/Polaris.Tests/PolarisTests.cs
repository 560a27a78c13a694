/*
 * Connects the Polaris client to the database and daemon that PolarisFixture sets up, then checks
 * the global state this leaves behind. Program.Connecte takes a ReglagesPoste built by Poste and
 * fills static state (Parametre.CurrentUser, SGBDM.Replicateur) that each test reads right after
 * connecting. PluginTest declares two menu entries under "&Test|", and Menus keeps only those, so
 * entries from other plugins never reach the assertions. The window part of the first test needs
 * DISPLAY and stops early without it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using LienSGBDM;
using Npgsql;
using PlugIns;
using Xunit;

namespace Polaris.Tests
{
    // Une base faite de sql/schema.sql, un RepDaemon, et des profils : l'administrateur (16384) et un profil sans licence.
    public class PolarisFixture : RepDaemonBase
    {
        /// <summary>
        /// base(12) gives the daemon NUR 12. Profile 20012 holds only ENVOIE_SMS in its rights and
        /// type_prog 2, and it is the profile the no-licence test connects with.
        /// </summary>
        public PolarisFixture() : base(12)
        {
            Sql("INSERT INTO profil (no_profil, nom, rights, type_prog) VALUES (20012, 'Vendeur', 'ENVOIE_SMS', 2)");
        }

        public ReglagesPoste Poste(string Profil)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder(ConnectionString);
            return ReglagesPoste.Lire(new[] { $"Database=postgresql://{b.Username}:{b.Password}@{b.Host}:{b.Port}/{b.Database}",
                "RepDaemonPort=" + Daemon.ListeningPort, "Profil=" + Profil });
        }
    }

    public class PolarisTests : IClassFixture<PolarisFixture>
    {
        public class FenetreTest : VForm
        {
            /// <summary>
            /// Static and only ever incremented, so it is shared by all tests; a test compares it
            /// before and after a click rather than against a fixed value.
            /// </summary>
            public static int Ouvertes;
            public FenetreTest() { Ouvertes++; }
        }

        public class PluginTest : Plugin
        {
            protected override string GetName() { return "Test"; }
            /// <summary>
            /// Both entries open the same window. The first needs ENVOIE_SMS alone, the second
            /// needs both publipostage rights, which is what lets a rights mask show one entry and
            /// hide the other.
            /// </summary>
            protected override PluginEntry[] GetEntries()
            {
                return new PluginEntry[]
                {
                    new VFormPluginEntry("", "&Test|&Fenêtre", "", typeof(FenetreTest), CSTRights.ENVOIE_SMS),
                    new VFormPluginEntry("", "&Test|&Publipostage", "", typeof(FenetreTest), CSTRights.SURVOL_PUBLIPOSTAGE, CSTRights.MODIFICATION_PUBLIPOSTAGE),
                };
            }
        }

        private readonly PolarisFixture F;
        public PolarisTests(PolarisFixture F) { this.F = F; }

        private static string[] Menus(Rights Droits)
        {
            // The result is limited to this plugin's "&Test|" paths, so it does not depend on
            // other loaded plugins; the order follows GetEntries.
            return PluginManager.DefaultManager.GetEntries(Droits).Where(e => e.MenuPath.StartsWith("&Test|")).Select(e => e.MenuPath).ToArray();
        }

        [Fact]
        public void Polaris_connecte_l_administrateur_et_ouvre_une_entree_du_menu()
        {
            Program.Connecte(F.Poste("16384"));
            Assert.Equal("Administrateur", Parametre.CurrentUser.Params.Username);
            Assert.Equal(TokenKind.GESTION, SGBDM.Replicateur.CurrentToken.OriginalToken.Kind);
            Assert.Equal(F.Daemon.ListeningPort, SGBDM.Replicateur.Port);
            Assert.Contains(PluginManager.DefaultManager.Plugins, p => p is PluginTest);
            Assert.Equal(new[] { "&Test|&Fenêtre", "&Test|&Publipostage" }, Menus(SGBDM.Replicateur.CurrentRights));
            // WinForms cannot build the main window without a display, so the checks above still
            // count and only the click is skipped.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            using (FenetrePrincipale f = Program.NouvelleFenetrePrincipale())
            {
                ToolStripMenuItem test = f.MenuPrincipal.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Test");
                int avant = FenetreTest.Ouvertes;
                // PerformClick runs the entry's handler. The opened window is expected among the
                // main window's OwnedForms, and it is closed before the using block disposes the
                // main window.
                test.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Fenêtre").PerformClick();
                Assert.Equal(avant + 1, FenetreTest.Ouvertes);
                Form ouverte = f.OwnedForms.OfType<FenetreTest>().Single();
                Assert.True(ouverte.Visible);
                ouverte.Close();
            }
        }

        [Fact]
        public void Sans_licence_un_profil_n_a_que_ce_que_le_masque_accorde()
        {
            Program.Connecte(F.Poste("20012"));
            // Despite the ENVOIE_SMS right stored for 20012, the mask is expected empty and the
            // token CAISSE rather than GESTION, so neither Test entry appears.
            Assert.Equal(CSTRights.Aucun, SGBDM.Replicateur.CurrentRights.Masque);
            Assert.Equal(TokenKind.CAISSE, SGBDM.Replicateur.CurrentToken.Kind);
            Assert.Empty(Menus(SGBDM.Replicateur.CurrentRights));
        }

        [Fact]
        public void Une_entree_est_cachee_sans_tous_ses_droits()
        {
            // ENVOIE_SMS plus SURVOL_PUBLIPOSTAGE shows Fenêtre but hides Publipostage, because
            // MODIFICATION_PUBLIPOSTAGE is missing; an unrelated right or null rights give
            // nothing.
            Assert.Equal(new[] { "&Test|&Fenêtre" }, Menus(new Rights { Masque = CSTRights.ENVOIE_SMS | CSTRights.SURVOL_PUBLIPOSTAGE }));
            Assert.Empty(Menus(new Rights { Masque = CSTRights.GestionPub }));
            Assert.Empty(Menus(null));
        }
    }
}
