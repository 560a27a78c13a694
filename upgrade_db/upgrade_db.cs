/*
 * Holds the data types and helpers used by the upgrade run: option and parameter holders, a
 * pg_upgrade wrapper, a console-plus-file logger, and static PostgreSQL utilities. Those utilities
 * edit pg_hba.conf and a config file's port line, set the postgres role password, read an
 * installed version, uninstall an old server and run one query. Several helpers write through
 * UpgradeDb.log, so that logger must exist first. DefineRolePassword shows the order needed for
 * temporary local trust access: OpenPgHba before a server restart, ClosePgHba afterwards, then a
 * second restart so the restored file is read.
 */
using logger;
using Npgsql;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Policy;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using System.Management.Instrumentation;
using TemplateObjet;
using System.Threading;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace upgrade_db
{
    /// <summary>
    /// Pairs a service name with an owner; ServiceUtils_Interne reads only ServiceName.
    /// </summary>
    public class ServiceInfos
    {
        public string ServiceName;
        public string Owner;

        public ServiceInfos(string ServiceName, string Owner)
        {
            this.ServiceName = ServiceName;
            this.Owner = Owner;
        }
    }

    /// <summary>
    /// With the defaults, no break is requested and WaitUntil sits at MinValue, which is always in
    /// the past, so Main starts the upgrade immediately.
    /// </summary>
    public class UpgradeDbArgs
    {
        public Version ToUpgradeVersion = null;
        public bool Sortie = false;
        public DateTime WaitUntil = DateTime.MinValue;
    }

    public class InstallerInfos
    {
        public string FileName;
        public string MajorVersion;
        public bool DeleteAfterInstall;
        public bool Is64Bits;
        public InstallerInfos(string FileName, string MajorVersion, bool DeleteAfterInstall, bool Is64Bits)
        {
            this.FileName = FileName;
            this.MajorVersion = MajorVersion;
            this.DeleteAfterInstall = DeleteAfterInstall;
            this.Is64Bits = Is64Bits;
        }
    }

    /// <summary>
    /// Main stops when CurrentPgPath keeps its empty default, and it compares NewVersion with 9.6
    /// before going on.
    /// </summary>
    public class UpgradeParams
    {
        public Version NewVersion = null;
        public string CurrentPgPath = "";
        public string NewPgPath = "";
        public string SetupPath = "";
        public bool DeleteSetupAfter = false;
        public bool HaveToInstall = true;
        public bool IsMinorInstall = false;
        public bool Getx64()
        {
            return OsVersionHelper.Is64BitOperatingSystem();
        }
    }

    /// <summary>
    /// Wraps a single pg_upgrade run from the old installation to the new one; both are expected to
    /// have bin and data directly under their root paths.
    /// </summary>
    public class DataMigrator
    {
        string _OldPgPath;
        string _NewPgPath;
        string _OldServicePort;
        string _NewServicePort;
        string _User;
        string _Pass;
        public DataMigrator(string OldPgPath, string NewPgPath, string OldServicePort, string NewServicePort, long TotalSize, string User, string Password)
        {
            this._OldPgPath = OldPgPath;
            this._NewPgPath = NewPgPath;
            this._OldServicePort = OldServicePort;
            this._NewServicePort = NewServicePort;
            this._User = User;
            this._Pass = Password;
        }

        public void Run()
        {
            try
            {
                Process P = new Process();
                // These are set on this process's own environment, so the child started below
                // inherits the user, password and client encoding, as does any child started
                // later.
                Environment.SetEnvironmentVariable("PGUSER", _User);
                Environment.SetEnvironmentVariable("PGPASSWORD", _Pass);
                Environment.SetEnvironmentVariable("client_encoding", "UTF8");
                // Trailing separators are trimmed before the paths are built, so NewPgPath
                // C:\pg\10\ gives "C:\pg\10\bin\pg_upgrade.exe", quoted to allow spaces.
                string Filename = string.Format("\"{0}{1}bin{1}pg_upgrade.exe\"", _NewPgPath.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar);
                // Placeholder 0 is the new root, 1 the separator and 2 the old root; -v asks
                // pg_upgrade for verbose output.
                string Args = string.Format(" --old-bindir \"{2}{1}bin\" --new-bindir \"{0}{1}bin\" --old-datadir \"{2}{1}data\" --new-datadir \"{0}{1}data\"  -v",
                _NewPgPath.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar,_OldPgPath.TrimEnd(Path.DirectorySeparatorChar), _OldServicePort, _NewServicePort);
                UpgradeDb.log.Log(Args);
                P.StartInfo = new ProcessStartInfo(Filename, Args);
                P.StartInfo.UseShellExecute = false ;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                P.WaitForExit();
                // Standard error is read only when pg_upgrade fails, after it has exited, and each
                // line is logged before the exception.
                if (P.ExitCode != 0)
                {
                    while (!P.StandardError.EndOfStream)
                    {
                        UpgradeDb.log.Log(P.StandardError.ReadLine());


                    }
                    throw new Exception("L'utilitaire de conversion à renvoyé une erreur !"); }


            }
            catch (Exception Ex)
            {
                // Any failure, including the non-zero exit above, is logged and rethrown as a new
                // exception that carries only the message with this prefix.
                UpgradeDb.log.Log("Erreur lors de la migration des données : " + Ex.Message);
                throw new Exception("Erreur lors de la migration des données : " + Ex.Message);
            }
        }
    }

    /// <summary>
    /// Writes each message to the console and, while open, to a timestamped UTF-8 log file; after
    /// Dispose only the console receives output.
    /// </summary>
    public class LogsUp : IDisposable
    {
        StreamWriter _Log;

        public void Log(string Message)
        {
            Console.WriteLine(Message);
            if (_Log != null)
            {
                // Each file line is prefixed with the local time.
                _Log.WriteLine(DateTime.Now.ToString() + " : " + Message);
            }
        }

        /// <summary>
        /// Writes without a line break; passing writelog false keeps the text on the console only.
        /// </summary>
        public void LogInLine(string Message, bool writelog = true)
        {
            Console.Write(Message);
            if (_Log != null & writelog)
            {
                _Log.Write(DateTime.Now.ToString() + " : " + Message);
            }
        }

        public void Dispose()
        {
            if (_Log != null)
            {
                _Log.Close();
            }
            _Log = null;
        }

        /// <summary>
        /// Closes the file if Dispose was never called.
        /// </summary>
        ~LogsUp()
        {
            if (_Log != null)
            {
                _Log.Close();
            }
            _Log = null;
        }

        public LogsUp()
        {
            DateTime now = DateTime.Now;
            // The name comes from the local start time without zero padding, so 9:05:03 ends in
            // -9-5-3.log, and the file sits in the current working directory. FileShare.ReadWrite
            // lets the file be read while the run goes on.
            _Log = new StreamWriter(new FileStream(string.Format("upgrade-{0}-{1}-{2}-{3}-{4}-{5}.log", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite), Encoding.UTF8);
            // AutoFlush puts each line on disk as soon as it is written, so the file holds
            // everything up to the last message.
            _Log.AutoFlush = true;
        }
    }

    public class PostgreSqlUtils
    {
        /// <summary>
        /// Ouverture du fichier pg_hba.conf
        /// copie le fichier en pg_hba.conf.backup
        /// remplace son contenu par des entrées host en trust pour postgres en local
        /// </summary>
        /// <param name="FilePath"></param>
        public static void OpenPgHba(string FilePath)
        {
            UpgradeDb.log.Log("Open pghba " + FilePath);
            // The new content goes to a .tmp file first and is then copied over the original; the
            // .backup copy is what ClosePgHba later restores.
            string PathTmp = FilePath + ".tmp";
            string PathBackup = FilePath + ".backup";
            File.Copy(FilePath, PathBackup, true);
            using (FileStream fsw = new FileStream(PathTmp, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fsw, Encoding.ASCII))
                {
                    //Entrée Host localhost qui permet d'accepter les connexion en local sans mot de passe
                    sw.WriteLine("host	all	postgres	127.0.0.1/32	trust");
                    // A major version above 5 adds the IPv6 loopback entry as well.
                    if (OsVersionHelper.GetOsInfos().dwMajorVersion > 5)
                    {
                        //Pour Vista/win7
                        sw.WriteLine("host	all	postgres	::1/128	trust");
                    }
                }
            FileMove(PathTmp, FilePath);
        }

        /// <summary>
        /// Restoration du pg_hba.conf
        /// recopie du backup dans le fichier pg_hba.conf
        /// supprime le fichier pg_hba.conf.backup
        /// </summary>
        public static void ClosePgHba(string FileName)
        {
            UpgradeDb.log.Log("Close pghba " + FileName);
            // If no .backup exists, FileMove does nothing and the trust-only file stays in place.
            FileMove(FileName + ".backup", FileName);

        }

        /// <summary>
        /// Replaces versFileName with deFileName by copying and then deleting the source; when the
        /// source is missing nothing happens and no error is raised.
        /// </summary>
        public static void FileMove(string deFileName, string versFileName)
        {
            if (File.Exists(deFileName))
            {
                if (File.Exists(versFileName))
                {
                    File.Delete(versFileName);
                }
                UpgradeDb.log.Log("copie de  " + deFileName + " vers " + versFileName);
                File.Copy(deFileName, versFileName, true);
                File.Delete(deFileName);
            }
        }

        /// <summary>
        /// The order is: stop the service, swap in the trust file, start it, run psql, and restore
        /// the file in the inner finally. The outer finally then stops and starts the service
        /// again, so the server runs with the restored rules even if psql failed.
        /// </summary>
        public static void DefineRolePassword(string InstallPath ,  string ServiceName,  string Port, string User, string Password)
        {
            UpgradeDb.log.Log("DefineRolePassword " + InstallPath + " " + ServiceName +" " + Port + " " + User );
            string PgHbaPath = InstallPath;
            // Either form of InstallPath gives the same file, e.g. C:\pg\ and C:\pg both give
            // C:\pg\data\pg_hba.conf.
            if (PgHbaPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                PgHbaPath = PgHbaPath + "data" + Path.DirectorySeparatorChar + "pg_hba.conf";
            else
                PgHbaPath = InstallPath + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar + "pg_hba.conf";
               
                
            try
            {
                //Arrêt du serveur Postgre
                ServiceUtils_Interne.StopService(ServiceName);
                try
                {
                    PostgreSqlUtils.OpenPgHba(PgHbaPath);
                    try
                    {
                        //Démarrage du serveur Postgre
                        ServiceUtils_Interne.StartService(ServiceName);
                        Process P = new Process();
                        UpgradeDb.log.Log("Start Process " + InstallPath + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "psql.exe -h 127.0.0.1 -p " + Port);
                        P.StartInfo = new ProcessStartInfo(InstallPath + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "psql.exe", " -h 127.0.0.1 -p " + Port);
                        P.StartInfo.UseShellExecute = false;

                        // Unlike DataMigrator, the credentials go only into this child's
                        // environment.
                        P.StartInfo.EnvironmentVariables.Add("PGUSER", User);
                        P.StartInfo.EnvironmentVariables.Add("PGPASSWORD", Password);
                        P.StartInfo.RedirectStandardInput = true;
                        P.StartInfo.RedirectStandardError = true;
                        P.StartInfo.RedirectStandardOutput = true;

                        P.Start();
                        // The role altered is always postgres, whatever User is. Single quotes are
                        // doubled for the SQL literal, so a'b becomes 'a''b', and a null password
                        // becomes an empty one.
                        P.StandardInput.WriteLine(String.Format("ALTER ROLE postgres WITH LOGIN password '{0}';", (Password ?? "").Replace("'", "''")));
                        P.StandardInput.WriteLine(@"\q");
                        // psql is fed the statement and \q on standard input, so it exits once it
                        // has read them; on a non-zero exit code, both stderr and stdout are added
                        // to the exception.
                        P.WaitForExit();
                        if (P.ExitCode != 0) {
                            string msg = P.StandardError.ReadToEnd();
                            msg += P.StandardOutput.ReadToEnd();

                            throw new Exception("Impossible de définir le mot de passe du rôle postgres ! " + msg); }
                    }
                    finally
                    {
                        PostgreSqlUtils.ClosePgHba(PgHbaPath);
                    }
                }
                finally
                {
                    //Arrêt du serveur Postgre
                    ServiceUtils_Interne.StopService(ServiceName);
                    //Démarrage du serveur Postgre
                    ServiceUtils_Interne.StartService(ServiceName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Returns null when bin\postgres.exe is absent; otherwise returns the executable's file
        /// version, and Version.Parse throws if that string is not a plain dotted number.
        /// </summary>
        public static Version ReadVersionFromBaseDir(string BaseDir)
        {
            if (File.Exists(BaseDir + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "postgres.exe"))
            {
                return Version.Parse(FileVersionInfo.GetVersionInfo(BaseDir + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "postgres.exe").FileVersion);
            }
            return null;
        }

        /// <summary>
        /// Reports through its return value: an empty string on success, otherwise an error
        /// message, and no exception leaves the method. InstallFolder is joined to the file name
        /// directly, so it must end with a separator.
        /// </summary>
        public static string UninstallPostgreSQL(string InstallFolder)
        {
            Process P = null;
            try
            {
                if (File.Exists(InstallFolder + "uninstall-postgresql.exe"))
                {
                    P = new Process();
                    // The quoted uninstaller is run through cmd /c in unattended mode, and the
                    // method blocks until it exits and then for 5 s more.
                    string Args=@"""" + InstallFolder + "uninstall-postgresql.exe" + @""" --unattendedmodeui minimal --mode unattended";
                    UpgradeDb.log.Log("Start Process cmd /c " + Args);
                    P.StartInfo = new ProcessStartInfo("cmd", "/c " + Args);
                    P.StartInfo.UseShellExecute = false;
                    P.StartInfo.RedirectStandardError = true;
                    P.StartInfo.RedirectStandardOutput = true;
                    P.StartInfo.Verb = "runas";

                    P.Start();
                    P.WaitForExit();
                    Thread.Sleep(5000);
                }
                else
                {
                    // Without that uninstaller, a folder path containing 8.2 falls back to removal
                    // through msiexec with a fixed product code; any other folder gets the 'no
                    // method found' message.
                    if (InstallFolder.IndexOf("8.2") >= 0)
                    {
                        P = new Process();
                        UpgradeDb.log.Log("Start Process msiexec /quiet /passive /qn /x{1F701DBD-1660-4108-B10A-FB435EA63BF0}" );
                        P.StartInfo = new ProcessStartInfo("msiexec", "/quiet /passive /qn /x{1F701DBD-1660-4108-B10A-FB435EA63BF0}" );
                        P.StartInfo.UseShellExecute = false;
                        P.StartInfo.RedirectStandardError = true;
                        P.StartInfo.RedirectStandardOutput = true;
                        P.StartInfo.Verb = "runas";

                        P.Start();
                        P.WaitForExit();
                        Thread.Sleep(5000);
                    }
                    else
                    {
                        return "Impossible de désinstaller l'ancien gestionnaire de base de données : aucune méthode de déinstallation trouvée !";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised before a Process was created yield an empty string, the same
                // result as success.
                if (P != null)
                {
                    return "Erreur lors du processus de désinstallation de l'ancien gestionnaire de bases de données :" + ex.Message;
                }
                else
                {
                    return "";
                }

            }
            return "";
        }

        /// <summary>
        /// Rewrites ConfigPath in place, and every line loses its leading spaces. In lines starting
        /// with port, each occurrence of OldPort is replaced, so 'port = 5432' with 5432 to 5433
        /// becomes 'port = 5433', while a commented '#port' line is left alone. The result is
        /// written back as ASCII.
        /// </summary>
        public static void UpdatePortFromConfig(string ConfigPath, string OldPort, string NewPort)
        {
            //1.Lecture du fichier en entiers
            //2.Construction du fichier de sorti
            //3.Ecriture du fichier
            System.Text.StringBuilder NewTxt = new StringBuilder();
            using (System.IO.Stream Fstream = File.OpenRead(ConfigPath))
            {
                using (System.IO.StreamReader Lecteur = new StreamReader(Fstream))
                {
                    while (Lecteur.Peek() >= 0)
                    {
                        string Ligne = Lecteur.ReadLine();
                        Ligne = Ligne.TrimStart(' ');
                        if (Ligne.StartsWith("port"))
                        {
                            Ligne = Ligne.Replace(OldPort, NewPort);
                        }
                        NewTxt.AppendLine(Ligne);
                    }
                }
            }
            using (Stream Flux = File.Create(ConfigPath))
            {
                using (StreamWriter Ecrivain = new StreamWriter(Flux, Encoding.ASCII))
                {
                    Ecrivain.Write(NewTxt.ToString());
                }
            }

        }

        /// <summary>
        /// Appends to the new pg_hba.conf every host line of the old one that it lacks, comparing
        /// after leading spaces are trimmed. Matching is on exact text, so differing whitespace
        /// counts as a new line, and the 'host' prefix also matches hostssl and hostnossl entries.
        /// Nothing is written when all old lines are already present.
        /// </summary>
        public static void SyncPgHba(String OldPgHbaPath, string NewPgHbaPath)
        {
            List<string> OldList = new List<string>();
            //Lecture de tous les lignes host
            using (StreamReader SR = new StreamReader(OldPgHbaPath)
                )
            {
                while (!SR.EndOfStream)
                {
                    string Ligne = SR.ReadLine();
                    Ligne = Ligne.TrimStart(' ');
                    if (Ligne.StartsWith("host"))
                    {
                        OldList.Add(Ligne);
                    }
                }
            }
            List<string> NewList = new List<string>();
            using (StreamReader SR = new StreamReader(NewPgHbaPath)
                )
            {
                while (!SR.EndOfStream)
                {
                    string Ligne = SR.ReadLine();
                    Ligne = Ligne.TrimStart(' ');
                    if (Ligne.StartsWith("host"))
                    {
                        NewList.Add(Ligne);
                    }
                }
            }
            List<string> DiffList = new List<string>();
            foreach (string Ligne in OldList)
            {
                if (!NewList.Contains(Ligne))
                {
                    DiffList.Add(Ligne);
                }
            }
            if (DiffList.Count > 0)
            {
                using (StreamWriter SW = new StreamWriter(NewPgHbaPath, true))
                {
                    foreach (String Ligne in DiffList)
                    {
                        SW.WriteLine(Ligne);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one non-query statement and reports through a string: "0" when exactly one row was
        /// affected, a connection or row-count message, the Npgsql ErrorCode as text, or a generic
        /// message naming the query when no database error is found in the exception. Port 0 means
        /// the default 5432.
        /// </summary>
        public static string ExecuteQuery(string User, string Password, string Host, ushort Port, string Database, string Query)
        {

            NpgsqlConnectionStringBuilder Builder = new NpgsqlConnectionStringBuilder();
            Builder.Username = User;
            Builder.Password = Password;
            Builder.Host = Host;
            if (Port == 0)
            {
                Builder.Port = 5432;
            }
            else
            {
                Builder.Port = Port;
            }
            Builder.Database = Database;
            NpgsqlConnection C = new NpgsqlConnection(Builder.ToString());
            try
            {
                C.Open();
            }
            catch (Exception ex)
            {
                return string.Format("Erreur lors à la connexion à la base de données '{0}' sur '{1}:{2}' avec l'utilisateur '{3}' : {4}", Database, Host, Builder.Port, User, ex.Message);
            }
            try
            {
                NpgsqlCommand Cmd = C.CreateCommand();
                Cmd.CommandText = Query;
                if (Cmd.ExecuteNonQuery() != 1)
                {
                    return string.Format("Impossible d'inserer l'ordre de reynchronisation sur la base de données'{0}' sur '{1}:{2}' avec l'utilisateur '{3}' !", Database, Host, Builder.Port, User);
                }
            }
            catch (Exception Ex)
            {
                DbException DBEx = UEG_Exception.ContainsDbError(Ex);
                if (DBEx != null)
                {
                    if (DBEx is NpgsqlException)
                    {
                        return ((NpgsqlException)DBEx).ErrorCode.ToString();
                    }
                }
                else
                {
                    return string.Format("Erreur lors de l'éxécution de la requête '{0}'", Query);
                }
            }
            finally
            {
                // Closes the connection on every path after a successful Open.
                C.Close();
            }
            return "0";
        }
    }
}
