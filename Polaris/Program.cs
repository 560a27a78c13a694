/*
 * Main parses the settings, then connects the profile, and opens the main window only once both
 * succeed. It returns 2 for bad settings, 1 for a failed connection and 0 after the window closes.
 * Connecte fills shared state on SGBDM and Parametre that NouvelleFenetrePrincipale then reads, so
 * the window must be built after connecting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using LienSGBDM;
using logger;
using norroZo.Parametre;
using norroZo.Right;
using PlugIns;
using TemplateObjet;

namespace Polaris
{
    // Réglages du poste : lignes «clé=valeur» d'un fichier (# = commentaire) puis arguments «clé=valeur», comme RepDaemon.
    public class ReglagesPoste
    {
        public string Database = "postgresql://postgres@127.0.0.1:5432/polaris";
        public string RepDaemonHost = "127.0.0.1";
        /// <summary>
        /// Default taken from a fresh RepConfig's ListenPort.
        /// </summary>
        public int RepDaemonPort = new RepClient.RepConfig().ListenPort;
        public string Profil = "16384";

        public static ReglagesPoste Lire(string[] args)
        {
            ReglagesPoste r = new ReglagesPoste();
            foreach (KeyValuePair<string, string> kv in TemplateObjet.LignesReglages.Lire(args))
            {
                string v = kv.Value;
                // Keys are compared exactly, so only these lowercase forms match. A key yielded
                // twice keeps its last value, and any other key aborts the whole read.
                switch (kv.Key)
                {
                    case "database": r.Database = v; break;
                    case "repdaemonhost": r.RepDaemonHost = v; break;
                    // A non-numeric port throws here and, like an unknown key, ends in Main's exit
                    // code 2.
                    case "repdaemonport": r.RepDaemonPort = int.Parse(v); break;
                    case "profil": r.Profil = v; break;
                    // Applied immediately to a static setting rather than stored in the returned
                    // object.
                    case "commapiurl": norroZo.Utilitaire.SendSMS.CommApiUrl = v; break;
                    default: throw new ArgumentException("Réglage inconnu : " + kv.Key);
                }
            }
            return r;
        }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            ReglagesPoste reglages;
            try
            {
                reglages = ReglagesPoste.Lire(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Polaris <réglages> [clé=valeur...] : " + ex.Message);
                return 2;
            }
            try
            {
                Connecte(reglages);
            }
            catch (Exception ex)
            {
                ULog.AppLog.Error(ex, "Connexion du profil n°{0} impossible", reglages.Profil);
                return 1;
            }
            Application.EnableVisualStyles();
            Application.Run(NouvelleFenetrePrincipale());
            return 0;
        }

        // Ouvre la base et le lien au service de réplication, puis connecte le profil : paramètres, droits, type de programme.
        public static void Connecte(ReglagesPoste Reglages)
        {
            SGBDM.ListeConnexions.Init(Reglages.Database);
            // Created before the context block because the lines inside assign rights and a token
            // onto SGBDM.Replicateur.
            SGBDM.Replicateur = new Replicateur(Reglages.RepDaemonHost, Reglages.RepDaemonPort);
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment()))
            {
                Parametre.CurrentUser.Params = ctx.GetCacheParameters(Reglages.Profil);
                SGBDM.Replicateur.CurrentRights = ctx.GetCacheRights(Reglages.Profil);
                TokenKind type = TokenKind.Aucun;
                ctx.SQLReader("SELECT type_prog FROM profil WHERE no_profil::text = '" + Reglages.Profil.Replace("'", "''") + "'",
                    r => type = (TokenKind)r.DataReader.GetInt32(0));
                SGBDM.Replicateur.CurrentToken = new SessionToken(type);
            }
        }

        // Fenêtre principale : son menu porte les entrées des greffons que les droits du profil autorisent.
        public static FenetrePrincipale NouvelleFenetrePrincipale()
        {
            FenetrePrincipale f = new FenetrePrincipale();
            foreach (PluginEntry e in PluginManager.DefaultManager.GetEntries(SGBDM.Replicateur.CurrentRights))
            {
                // Copied per iteration so each menu delegate runs its own entry.
                PluginEntry entree = e;
                f.AjouteMenu(e.MenuPath, delegate { entree.Execute(); });
            }
            return f;
        }
    }
}
