/*
 * Works out which installed PostgreSQL is older than the newest version on hand, then migrates its
 * data to that version. GetUpgradeParams gathers candidate versions from setup programs in the
 * tool's folder (Windows), from binaries under /usr/lib/postgresql (Debian) and from detected
 * installations, and chooses the target. Process then uses those parameters. It stops the tool's
 * own services, installs or creates the new instance, copies the data, swaps the two ports and
 * restarts. Detecter rescans the machine each time it is called, so Trouver sees an instance
 * created moments earlier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace upgrade_db
{
    /// <summary>
    /// Détection du PostgreSQL installé (registre et services sous Windows, clusters Debian ailleurs)
    /// et migration vers la version disponible la plus récente.
    /// </summary>
    public class DatabaseUpgrader
    {
        const string Utilisateur = "postgres";
        /// <summary>
        /// Used as the superuser password for new installs, role setup and data migration; falls
        /// back to "postgres" when PGPASSWORD is unset.
        /// </summary>
        static readonly string MotDePasse = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";
        static readonly bool EstWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// One detected instance. Chemin is the key Trouver matches on. On Debian it is the
        /// cluster's config folder (/etc/postgresql/&lt;ver&gt;/&lt;cluster&gt;), and Service holds
        /// "&lt;ver&gt; &lt;cluster&gt;" as pg_ctlcluster expects.
        /// </summary>
        class Installation
        {
            public Version Version;
            public string Chemin, Bin, Data, Conf, Service, Port;
        }

        public UpgradeParams GetUpgradeParams(UpgradeDbArgs Args)
        {
            UpgradeParams Params = new UpgradeParams();
            List<Installation> Installees = Detecter();
            //Versions disponibles : installeurs posés à côté de l'utilitaire (Windows), binaires installés (Debian)
            SortedDictionary<Version, InstallerInfos> Dispo = new SortedDictionary<Version, InstallerInfos>();
            if (EstWindows)
            {
                // The version is taken from the file name, so a file like
                // postgresql-12.3-1-windows-x64.exe gives 12.3, and "x64" anywhere in the name
                // marks it 64-bit.
                foreach (string Fichier in Directory.GetFiles(Application.StartupPath, "postgresql-*.exe"))
                {
                    bool x64 = Fichier.Contains("x64");
                    Version V = LireVersion(Path.GetFileName(Fichier));
                    // 64-bit installers are skipped unless Getx64 is set. For a version already
                    // seen, only an installer whose bitness matches Getx64 replaces the entry, so
                    // a matching build wins over a 32-bit one.
                    if (x64 && !Params.Getx64() || Dispo.ContainsKey(V) && x64 != Params.Getx64())
                        continue;
                    Dispo[V] = new InstallerInfos(Fichier, Majeure(V).ToString(), true, x64);
                }
            }
            else if (Directory.Exists("/usr/lib/postgresql"))
            {
                foreach (string Dossier in Directory.GetDirectories("/usr/lib/postgresql"))
                    if (File.Exists(Path.Combine(Dossier, "bin", "postgres")))
                        Dispo[LireVersion(Path.GetFileName(Dossier))] = null;
            }
            foreach (Installation I in Installees)
            {
                UpgradeDb.log.Log(string.Format("PostgreSQL {0} trouvé : {1} (données {2}, port {3})", I.Version, I.Chemin, I.Data, I.Port));
                // Versions already installed get a null entry, so an installer of the same version
                // is dropped and Setup stays null.
                Dispo[I.Version] = null;
            }
            // Keys are sorted, so this takes the highest version whose major part is within the
            // requested limit. Example: keys 9.6.1, 12.3, 13.1 with limit 12.0 give 12.3, because
            // Majeure(13.1)=13.0 exceeds it.
            Version Cible = Dispo.Keys.LastOrDefault(V => Args.ToUpgradeVersion == null || Majeure(V) <= Args.ToUpgradeVersion);
            // With no target at all (Cible null), the list is empty and the exception below is
            // thrown.
            List<Installation> Anciennes = Installees.FindAll(I => Cible != null && I.Version < Cible);
            if (Anciennes.Count == 0)
                throw new ArgumentNullException("CurrentPgPath", "Aucune installation de PostgreSQL antérieure à " + Cible);

            // An existing instance at or above the target means no install is needed, and its path
            // becomes the new path.
            Installation Nouvelle = Installees.Find(I => I.Version >= Cible);
            InstallerInfos Setup = Dispo[Cible];
            Params.NewVersion = Cible;
            // Left empty when several older instances exist.
            Params.CurrentPgPath = Anciennes.Count == 1 ? Anciennes[0].Chemin : "";
            // Example: 9.6.1 and 9.6.5 share major 9.6, and 12.2 and 12.5 share 12.0, so both
            // count as in-place minor updates.
            Params.IsMinorInstall = Majeure(Anciennes[0].Version) == Majeure(Cible);
            Params.HaveToInstall = Nouvelle == null;
            Params.NewPgPath = Params.IsMinorInstall ? Params.CurrentPgPath : Nouvelle != null ? Nouvelle.Chemin : CheminNouvelle(Cible, Anciennes[0], Setup);
            Params.SetupPath = Setup != null ? Setup.FileName : "";
            Params.DeleteSetupAfter = Setup != null && Setup.DeleteAfterInstall;
            UpgradeDb.log.Log(string.Format("Migration de {0} vers PostgreSQL {1} : {2}", Params.CurrentPgPath, Cible, Params.NewPgPath));
            return Params;
        }

        public void Process(UpgradeDbArgs Args, UpgradeParams Params)
        {
            // Services running from this tool's folder are stopped for the whole migration, and
            // the finally block restarts them even when a step throws.
            List<ServiceInfos> RepServices = ServicesPolaris();
            ServiceUtils_Interne.StopService(RepServices);
            try
            {
            Installation Ancienne = Trouver(Params.CurrentPgPath);
            if (Params.HaveToInstall)
            {
                // The new instance first runs one port above the old one so both can start side by
                // side. The ports are swapped after the data is copied.
                string Port = (Convert.ToInt32(Ancienne.Port) + 1).ToString();
                // NewPgPath is /etc/postgresql/<ver>/<cluster>, so the parent folder name is the
                // version and the last name is the cluster.
                if (!EstWindows)
                    Executer("pg_createcluster", string.Format("-p {0} {1} {2}", Port, Path.GetFileName(Path.GetDirectoryName(Params.NewPgPath)), Path.GetFileName(Params.NewPgPath)));
                else if (Params.IsMinorInstall)
                    Executer(Params.SetupPath, "--mode unattended --unattendedmodeui minimal");
                else
                    Executer(Params.SetupPath, string.Format("--mode unattended --unattendedmodeui minimal --prefix \"{0}\" --datadir \"{0}\\data\" --serverport {1} --superpassword \"{2}\"", Params.NewPgPath, Port, MotDePasse));
            }
            // Looked up only after the install step, because Trouver rescans and a freshly created
            // instance only appears then.
            Installation Nouvelle = Trouver(Params.NewPgPath);
            if (!Params.IsMinorInstall)
            {
                if (EstWindows)
                {
                    // The same password is set on both instances because DataMigrator connects to
                    // each with it.
                    PostgreSqlUtils.DefineRolePassword(Ancienne.Chemin, Ancienne.Service, Ancienne.Port, Utilisateur, MotDePasse);
                    PostgreSqlUtils.DefineRolePassword(Nouvelle.Chemin, Nouvelle.Service, Nouvelle.Port, Utilisateur, MotDePasse);
                }
                Arreter(Ancienne);
                Arreter(Nouvelle);
                if (EstWindows)
                {
                    // Total size in bytes of every file under the old data folder, passed to
                    // DataMigrator.
                    long Taille = new DirectoryInfo(Ancienne.Data).GetFiles("*", SearchOption.AllDirectories).Sum(F => F.Length);
                    new DataMigrator(Ancienne.Chemin, Nouvelle.Chemin, Ancienne.Port, Nouvelle.Port, Taille, Utilisateur, MotDePasse).Run();
                }
                else
                {
                    //pg_upgrade refuse root et lit la configuration Debian dans /etc/postgresql
                    string Prog = Nouvelle.Bin + "/pg_upgrade";
                    string Arg = string.Format("-b {0} -B {1} -d {2} -D {3} -o \"-c config_file={4}/postgresql.conf\" -O \"-c config_file={5}/postgresql.conf\"",
                        Ancienne.Bin, Nouvelle.Bin, Ancienne.Data, Nouvelle.Data, Ancienne.Conf, Nouvelle.Conf);
                    // When running as root, the same pg_upgrade command line is run through
                    // runuser as the postgres account.
                    if (Environment.UserName == "root")
                    {
                        Arg = "-u postgres -- " + Prog + " " + Arg;
                        Prog = "runuser";
                    }
                    Executer(Prog, Arg);
                }
                PostgreSqlUtils.SyncPgHba(Path.Combine(Ancienne.Conf, "pg_hba.conf"), Path.Combine(Nouvelle.Conf, "pg_hba.conf"));
                //La nouvelle version reprend le port de l'ancienne, l'ancienne prend celui de la nouvelle
                PostgreSqlUtils.UpdatePortFromConfig(Path.Combine(Nouvelle.Conf, "postgresql.conf"), Nouvelle.Port, Ancienne.Port);
                // These Installation objects are not refreshed, so Ancienne.Port and Nouvelle.Port
                // still hold the pre-swap values used for both rewrites.
                PostgreSqlUtils.UpdatePortFromConfig(Path.Combine(Ancienne.Conf, "postgresql.conf"), Ancienne.Port, Nouvelle.Port);
                if (EstWindows)
                {
                    string Erreur = PostgreSqlUtils.UninstallPostgreSQL(Ancienne.Chemin + Path.DirectorySeparatorChar);
                    if (Erreur != "")
                        UpgradeDb.log.Log(Erreur);
                }
            }
            if (EstWindows)
                ServiceUtils_Interne.StartService(Nouvelle.Service);
            else
                Executer("pg_ctlcluster", Nouvelle.Service + " start");
            }
            finally
            {
                // Runs after a successful start and after any exception alike.
                ServiceUtils_Interne.StartService(RepServices);
            }
            // Reached only when the migration did not throw, so a failed run keeps the installer.
            if (Params.DeleteSetupAfter)
                File.Delete(Params.SetupPath);
        }

        static List<Installation> Detecter()
        {
            List<Installation> L = new List<Installation>();
            // On Debian, each postgresql.conf found under /etc/postgresql yields one cluster. The
            // version is the name of its grandparent folder, and data_directory and port are read
            // from the file, with port defaulting to 5432.
            if (!EstWindows)
            {
                //Debian : /etc/postgresql/<version>/<cluster>/postgresql.conf
                if (Directory.Exists("/etc/postgresql"))
                    foreach (string Conf in Directory.GetFiles("/etc/postgresql", "postgresql.conf", SearchOption.AllDirectories))
                    {
                        string Dossier = Path.GetDirectoryName(Conf);
                        string Ver = Path.GetFileName(Path.GetDirectoryName(Dossier));
                        L.Add(new Installation { Version = LireVersion(Ver), Chemin = Dossier, Bin = "/usr/lib/postgresql/" + Ver + "/bin", Data = LireConf(Conf, "data_directory"),
                            Conf = Dossier, Service = Ver + " " + Path.GetFileName(Dossier), Port = LireConf(Conf, "port") ?? "5432" });
                    }
                return L;
            }
            // Both registry views are read, and the Chemin check below skips an installation
            // already found in the other view.
            foreach (RegistryView Vue in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                using (RegistryKey Cle = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Vue).OpenSubKey(@"SOFTWARE\PostgreSQL\Installations"))
                {
                    if (Cle == null)
                        continue;
                    foreach (string Nom in Cle.GetSubKeyNames())
                        using (RegistryKey I = Cle.OpenSubKey(Nom))
                        {
                            string Base = Convert.ToString(I.GetValue("Base Directory")).TrimEnd('\\');
                            if (Base == "" || L.Exists(X => X.Chemin == Base))
                                continue;
                            string Data = Base + "\\data";
                            // The version read from the base directory is preferred, and the
                            // registry's Version string is parsed only when that gives null.
                            L.Add(new Installation { Version = PostgreSqlUtils.ReadVersionFromBaseDir(Base) ?? LireVersion(Convert.ToString(I.GetValue("Version"))), Chemin = Base,
                                Bin = Base + "\\bin", Data = Data, Conf = Data, Service = Convert.ToString(I.GetValue("Service ID")), Port = LireConf(Data + "\\postgresql.conf", "port") ?? "5432" });
                        }
                }
            return L;
        }

        static Installation Trouver(string Chemin)
        {
            // Matches on the exact Chemin string and throws when nothing matches, including for an
            // empty path.
            return Detecter().Find(I => I.Chemin == Chemin) ?? throw new Exception("Installation PostgreSQL introuvable : " + Chemin);
        }

        static string CheminNouvelle(Version Cible, Installation Ancienne, InstallerInfos Setup)
        {
            // Folder names follow PostgreSQL numbering: 12.3 gives "12", and 9.6.5 gives "9.6".
            string Ver = Cible.Major >= 10 ? Cible.Major.ToString() : Cible.ToString(2);
            if (!EstWindows)
                return Path.Combine("/etc/postgresql", Ver, Path.GetFileName(Ancienne.Chemin));
            // ProgramW6432 points to the 64-bit Program Files folder, and ProgramFiles(x86) to the
            // 32-bit one. The special folder is used when the variable is missing.
            string Programmes = Environment.GetEnvironmentVariable(Setup.Is64Bits ? "ProgramW6432" : "ProgramFiles(x86)") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return Path.Combine(Programmes, "PostgreSQL", Ver);
        }

        /// <summary>
        /// Services Windows lancés depuis le dossier de l'utilitaire (réplicateur...), arrêtés pendant la migration.
        /// </summary>
        static List<ServiceInfos> ServicesPolaris()
        {
            List<ServiceInfos> L = new List<ServiceInfos>();
            // Uses WMI to keep running services whose executable path contains the tool's folder,
            // compared case-insensitively, and records the name and start account of each.
            if (EstWindows)
                using (ManagementObjectSearcher S = new ManagementObjectSearcher("SELECT Name, StartName, PathName FROM Win32_Service WHERE State = 'Running'"))
                    foreach (ManagementObject M in S.Get())
                        if (Convert.ToString(M["PathName"]).IndexOf(Application.StartupPath, StringComparison.OrdinalIgnoreCase) >= 0)
                            L.Add(new ServiceInfos(Convert.ToString(M["Name"]), Convert.ToString(M["StartName"])));
            return L;
        }

        static void Arreter(Installation I)
        {
            // On Debian a non-zero exit from the stop command is ignored.
            if (EstWindows)
                ServiceUtils_Interne.StopService(I.Service);
            else
                Executer("pg_ctlcluster", I.Service + " stop", false);
        }

        static void Executer(string Fichier, string Arguments, bool Verifier = true)
        {
            UpgradeDb.log.Log("Start Process " + Fichier + " " + Arguments);
            // Only standard error is redirected, and it feeds the exception message. The temp
            // folder serves as the working directory.
            ProcessStartInfo Info = new ProcessStartInfo(Fichier, Arguments) { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath() };
            using (System.Diagnostics.Process P = System.Diagnostics.Process.Start(Info))
            {
                // Standard error is read to the end before WaitForExit, so the child cannot block
                // on a full error pipe while this side waits for it to exit.
                string Erreur = P.StandardError.ReadToEnd();
                P.WaitForExit();
                if (Verifier && P.ExitCode != 0)
                    throw new Exception(Path.GetFileName(Fichier) + " a renvoyé une erreur : " + Erreur);
            }
        }

        static string LireConf(string Fichier, string Cle)
        {
            foreach (string Ligne in File.Exists(Fichier) ? File.ReadAllLines(Fichier) : new string[0])
            {
                // Text after '#' is dropped and the line is split on the first '=' only. Example:
                // "port = 5433 # note" gives "5433", and a quoted path loses its quotes. The first
                // matching line wins, and a missing file or key gives null.
                string[] S = Ligne.Split('#')[0].Split(new[] { '=' }, 2);
                if (S.Length == 2 && S[0].Trim() == Cle)
                    return S[1].Trim().Trim('\'');
            }
            return null;
        }

        static Version LireVersion(string Texte)
        {
            // Takes the first dotted run of digits. "12" becomes 12.0 because Version.Parse needs
            // two parts, and text with no digits gives null.
            Match M = Regex.Match(Texte ?? "", @"\d+(\.\d+)*");
            return M.Success ? Version.Parse(M.Value.Contains(".") ? M.Value : M.Value + ".0") : null;
        }

        static Version Majeure(Version V)
        {
            // From 10 on, the major version is one number (12.3 gives 12.0). Before 10 it is two
            // numbers (9.6.5 gives 9.6).
            return V.Major >= 10 ? new Version(V.Major, 0) : new Version(V.Major, V.Minor);
        }
    }
}
