/*
 * Runs one upgrade: it coordinates with any other running copy through a named 1024-byte shared
 * memory block, parses the command line, asks DatabaseUpgrader for parameters, optionally waits
 * until a scheduled time, then calls Process. Byte 0 of the block is a cancel request that a newer
 * instance sets to stop an older one still waiting. Byte 1 becomes 2 once the upgrade itself is
 * under way, and from then on new instances exit at once with -1. The static log must be created
 * before GetUpgradeArgs or any service or PostgreSQL helper runs, because they all write through
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using TemplateObjet;
using System.IO.MemoryMappedFiles;

namespace upgrade_db
{

    class UpgradeDb
    {
        /// <summary>
        /// Shared by every class of the program; it is null until Main creates it in its using
        /// block, so helpers called before that point cannot log.
        /// </summary>
        public static LogsUp log;
        /// <summary>
        /// Handle to the named block shared between instances; opened or created at the start of
        /// Main and disposed in its outer finally.
        /// </summary>
        public static MemoryMappedFile MemoryMappedFile ;
        /// <summary>
        /// Arguments of the form key=value go into the dictionary. An argument with no '=', or
        /// whose first '=' sits at index 0 or 1, is taken as a file name, and the last such
        /// argument wins. Only the text between the first and second '=' becomes the value, and a
        /// repeated key makes Add throw. The bare name becomes pgPath only when no pgPath= was
        /// given; for example, args D:\pg and break=1 give pgPath=D:\pg and break=1.
        /// </summary>
        private static Dictionary<string, string> GetArgs(string[] args)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            string filename = "";
            if (args.Length > 0)
            {
                foreach (string arg in args)
                {
                    if (arg.IndexOf('=') > 1)
                    {
                        string[] s = arg.Split('=');
                        d.Add(s[0], s[1]);
                    }
                    else
                    {
                        filename = arg;
                    }
                }
                if (filename != "" && !d.ContainsKey("pgPath"))
                {
                    d.Add("pgPath", filename);

                }
            }
            return d;
        }
        /// <summary>
        /// wait-until must hold six dash-separated integers in the order
        /// year-month-day-hour-minute-second. Any other count leaves WaitUntil at
        /// DateTime.MinValue, which means no wait. Convert.ToInt32 or the DateTime constructor
        /// throws on non-numeric or out-of-range parts. The mere presence of a break key sets
        /// Sortie, whatever its value.
        /// </summary>
        public static UpgradeDbArgs GetUpgradeArgs(string[] args)
        {
            UpgradeDbArgs Lu = new UpgradeDbArgs();
            Dictionary<string, string> d = GetArgs(args);

            if (d.ContainsKey("wait-until"))
            {
                string[] S = d["wait-until"].Split('-');
                if (S.Length == 6)
                {
                    Lu.WaitUntil = new DateTime(Convert.ToInt32(S[0]), Convert.ToInt32(S[1]), Convert.ToInt32(S[2]), Convert.ToInt32(S[3]), Convert.ToInt32(S[4]), Convert.ToInt32(S[5]));
                    // The two checks run in sequence, so a Friday moves to Saturday and then on to
                    // Sunday, and a Saturday moves to Sunday; the time of day is kept.
                    if (Lu.WaitUntil.DayOfWeek == DayOfWeek.Friday)                    
                    {
                        Lu.WaitUntil = Lu.WaitUntil.AddDays(1);
                    }
                    if (Lu.WaitUntil.DayOfWeek == DayOfWeek.Saturday)
                    {
                        Lu.WaitUntil = Lu.WaitUntil.AddDays(1);
                    }

                }
            }
            if (d.ContainsKey("break"))
            {
                Lu.Sortie = true;
            }
            // Logged even when no wait was given, in which case it shows DateTime.MinValue.
            log.Log(string.Format("Heure programmée {0}", Lu.WaitUntil.ToString()));
            return Lu;
        }

        /// <summary>
        /// Exit codes are 0 on success, when break is given, or when CurrentPgPath is empty. They
        /// are -1 when another instance has already begun or an ArgumentNullException surfaces, and
        /// 1 after any other error, once a key is pressed.
        /// </summary>
        static int Main(string[] args)
        {
            try { 
            // OpenExisting succeeds only while another instance holds the block; otherwise
            // FileNotFoundException sends control to the catch that creates it.
            MemoryMappedFile = MemoryMappedFile.OpenExisting("update_db_zalvaren");
                byte statu = 0;
                using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                {
                    accessor.Read(1, out statu);
                }
                // Status 2 means another instance has already started the upgrade, so this one
                // leaves without touching the block.
                if (statu == 2)
                    return -1;
                using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                    {
                        // Sets the cancel flag so that an older instance still in its wait loop
                        // throws and gives up.
                        byte statu1 = 1;
                        accessor.Write(0, ref statu1);
                        
                    }

                // Gives the other instance's one-second polling loop time to see the flag;
                // re-reading byte 1 afterwards catches the case where it switched to the upgrade
                // in between.
                Thread.Sleep(3000);
                statu = 0;
                using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                {
                    accessor.Read(1, out statu);
                }
                if (statu == 2)
                    return -1;


            }
            catch (System.IO.FileNotFoundException)
            {
                // No other instance is running, so a fresh 1024-byte block is created under the
                // same name.
                MemoryMappedFile = MemoryMappedFile.CreateOrOpen("update_db_zalvaren", 1024, MemoryMappedFileAccess.ReadWrite);
            }
            // Both flags are cleared, so this instance starts with no cancel request and no
            // running status, taking over from any instance it just cancelled.
            using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
            {
                byte tmp = 0;
                accessor.Write(0, ref tmp);
                
                accessor.Write(1, ref  tmp);
            }
            try
            {
                using (log = new LogsUp())
                {
                    log.Log(string.Format("Utilitaire de migration PostgreSQL", FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion));
                   
                    try
                    {
                        DatabaseUpgrader Algo = new DatabaseUpgrader();

                        UpgradeDbArgs UpgradeArgs = GetUpgradeArgs(args);
                        UpgradeParams UpgradeParam = Algo.GetUpgradeParams(UpgradeArgs);
                        // GetUpgradeParams has already run at this point, so break still goes
                        // through that call before exiting with 0.
                        if(UpgradeArgs.Sortie)
                            return 0;
                        // The logged message treats an empty CurrentPgPath as more than one
                        // installed version; the text stays on screen for 10 s before the exit.
                        if (UpgradeParam.CurrentPgPath == "")
                        {
                            log.Log("Mise à jour automatique impossible il existe plus d'une version de postgres sur la machine");
                            Thread.Sleep(10 * 1000);
                            return 0; 
                        }
                        
                        // Versions below 9.6 end in the generic error branch, which waits for a
                        // key and returns 1.
                        if (UpgradeParam.NewVersion < new Version(9, 6))
                        {
                            log.Log("Mise à jour automatique ne peut mettre à jour que la version 9.6");
                            throw new Exception("Attente annuler");
                        }
                        if (UpgradeArgs.WaitUntil > DateTime.Now)
                        {
                            log.Log("*******************************************************************************");
                            log.Log("LA MISE A JOUR DE POLARIS/POSTGRES EST PROGRAMMEE POUR LE : " + UpgradeArgs.WaitUntil.ToString());
                            log.Log("IL NE FAUT PAS FERMER CETTE FENETRE");
                            log.Log("IL NE FAUT PAS ÉTEINDRE L'ORDINATEUR");
                            log.Log("VOUS POUVEZ CONTINUER A TRAVAILLER ET/OU A SAISIR VOS VENTES");
                            log.Log("POUR TOUTE QUESTION VEUILLEZ APPELER LA HOTLINE DE ZALVAREN INFORMATIQUE AU 01-00-00-00-00");
                            log.Log("*******************************************************************************");

                            // Polls once per second. A cancel request (byte 0 = 1) aborts;
                            // otherwise it sleeps the smaller of 1000 ms and the time left, so 2.4
                            // s left gives sleeps of 1000, 1000 and 400 ms.
                            byte asked = 0;
                            do
                            {
                                using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                                {
                                    accessor.Read(0, out asked);
                                }
                                            if (asked == 1) {
                                throw new Exception("Attente annuler"); }
                                int Time = 1000; 
                                
                                Time = (int)Math.Min(Time, (UpgradeArgs.WaitUntil - DateTime.Now).TotalMilliseconds);
                                Thread.Sleep(Time);
                            } while ((UpgradeArgs.WaitUntil - DateTime.Now).TotalMilliseconds > 0);
                            // Marks the upgrade as started, so later instances exit immediately
                            // instead of cancelling this one.
                            using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                            {
                                byte ChangeStatuTo = 2;
                                accessor.Write(1, ref ChangeStatuTo);
                            }

                        }
                        else{

                            // No wait is scheduled, but the cancel flag is still checked once,
                            // since another instance may have set it after the start-up checks.
                            byte asked = 0;
                            using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                            {
                                accessor.Read(0, out asked);
                            }
                            if (asked == 1) {
                                throw new Exception("Attente annuler"); }
                            using (MemoryMappedViewAccessor accessor = MemoryMappedFile.CreateViewAccessor())
                            {
                                byte ChangeStatuTo = 2;
                                accessor.Write(1, ref ChangeStatuTo);
                            }
                        }

                            Algo.Process(UpgradeArgs, UpgradeParam);
                        log.Log("*******************************************************************************");
                        log.Log("La migration du gestionnaire de bases de données a été réalisée avec succès !");
                        log.Log("Redémarrer l’ordinateur pour finir la migration");
                        log.Log("*******************************************************************************");
                        // Keeps the window and the success message open for about 24.8 days,
                        // Int32.MaxValue milliseconds being roughly that long; return 0 is reached
                        // only afterwards.
                        Thread.Sleep(Int32.MaxValue-2);

                        return 0;
                    }
                    
                    catch (Exception Ex)
                    {
                        // An ArgumentNullException from anywhere in the run is treated as nothing
                        // to do: a 3-second pause, exit -1, and no key press needed.
                        if (Ex is ArgumentNullException) {
                            log.Log("Rien à faire");
                            Thread.Sleep(3 * 1000);
                            return -1;
                        }
                        else
                        {
                            // Every other error, including the 'Attente annuler' cancellations
                            // above, is logged with its inner exception and stack trace, and the
                            // program then waits for a key.
                            log.Log(Ex.Message);
                            log.Log("Erreur :" + Ex.Message);
                            log.Log(Ex.InnerException!=null?Ex.InnerException.ToString():"");
                            log.Log(Ex.StackTrace);
                            log.Log("Appuyez sur une touche pour quitter");
                            Console.ReadKey();
                            return 1;
                        }
                    }
                }
            }
            finally{MemoryMappedFile.Dispose();}

        }
    }
}
