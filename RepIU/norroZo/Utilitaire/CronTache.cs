/*
 * Models a cron-style scheduled task with six fields (minute, hour, day of month, month, year, day
 * of week), stores it as a row of the crontab table, runs it and reports the outcome. Rows are
 * read through GetSQLFields and LoadCronFromDataReader, which build the plugin's subclass through
 * CreateFromOperation and parse the schedule through SetDateString into integer lists.
 * GetNextExecution walks forward from a given instant to the next matching minute, using
 * NeedExecute to test each candidate day. The public Run wraps the plugin's protected Run in its
 * own progress scope and log. It then writes the last and next execution back to crontab and may
 * mail a report. SendFiles and _SendFTP move result files to a folder, FTP-style server, internal
 * message or email, zipping them first if asked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using System.ComponentModel.DataAnnotations;

using LoadResources;

using RepCommon;
using RepCommon.TableClass;
using logger;

using RepMetier.Views;

using RenviNex;
using RenviNex.Utilitaire;
using RenviNex.Utilitaire.IMessage;
using RenviNex.Replication;

using RepGestionSQL;

using TemplateObjet;
using TemplateObjet.API;

using NetworkLayer.Utilitaires;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// One scheduled task: the schedule lists, the crontab row keys, the report address and the
    /// option flags. Plugin subclasses supply the work by overriding the protected Run, CanExecute
    /// and the log properties.
    /// </summary>
    public class CronTache
    {
        /// <summary>
        /// Guards the schedule lists in SetDateString, NeedExecute and GetDateString. Monitor locks
        /// are reentrant, so NeedExecute can lock again when GetNextExecution calls it from inside
        /// SetDateString.
        /// </summary>
        protected readonly object ObjSyncCron = new object();

        private string _Config = "";

        public string Libelle = "";

        /// <summary>
        /// Only copied onto the FTP client in _SendFTP, along with SansBuffer; nothing else in this
        /// class reads it.
        /// </summary>
        private bool _TmpCSV = false;
        public bool TmpCSV
        {
            get { return _TmpCSV; }
            set { _TmpCSV = value; }
        }

        public bool SansBuffer { get; set; }

        /// <summary>
        /// Saved to and loaded from the no_rep_replicateur column.
        /// </summary>
        public String NoReplicateur;

        /// <summary>
        /// Each list holds the accepted values of one schedule field. A null or empty list matches
        /// every value in bit_is_set and is written back as "*" by PutBloc. Both SetDateString
        /// overloads replace all six lists together.
        /// </summary>
        private int[] _Minutes = null;
        private int[] _Heures = null;
        private int[] _Jours = null;
        private int[] _Mois = null;
        private int[] _Annee = null;
        private int[] _JdS = null;

        /// <summary>
        /// These backing fields are internal so LoadCronFromDataReader can fill them directly;
        /// going around the setter means loading leaves _MoveDate false.
        /// </summary>
        internal DateTime _LastExecutionWithoutError = DateTime.MinValue;
        internal DateTime _LastExecutionWithoutErrorBase = DateTime.MinValue;

        public DateTime LastExecution;
        /// <summary>
        /// Set by every assignment through the LastExecutionWithoutError setter, including Run's
        /// own on success. When a later run fails, this flag makes Run still write lastexecution_we
        /// from the current value.
        /// </summary>
        private bool _MoveDate = false;
        public DateTime LastExecutionWithoutError
        {
            get
            {
                // Values earlier than year 1900, including the DateTime.MinValue default, read as
                // the first day of 1900. Callers therefore always get a date that can be formatted
                // for SQL.
                if (_LastExecutionWithoutError < new DateTime(1900, 1, 1))
                    return new DateTime(1900, 1, 1);
                return _LastExecutionWithoutError;
            }
            set
            {
                _LastExecutionWithoutError = value;
                _MoveDate = true;
            }
        }
        public DateTime LastExecutionWithoutErrorBase
        {
            get
            {
                if (_LastExecutionWithoutErrorBase < new DateTime(1900, 1, 1))
                    return new DateTime(1900, 1, 1);
                return this._LastExecutionWithoutErrorBase;
            }
            set
            {
                this._LastExecutionWithoutErrorBase = value;
            }
        }
        /// <summary>
        /// Kept in memory only. SetDateString, LoadCronFromDataReader and the end of Run recompute
        /// it, and InLate compares the clock against it.
        /// </summary>
        public DateTime NextExecution;

        private PlugIns.PluginCronTache _PluginInfos = null;

        public PlugIns.PluginCronTache PluginInfos
        {
            get
            {
                // Resolves the plugin descriptor on first access and caches it. It throws
                // ArgumentException instead of returning null when the entry name is empty or no
                // plugin matches. The cache lasts until PluginEntryName is set again.
                if (this._PluginInfos == null)
                {
                    if (this._PluginEntryName == null || this._PluginEntryName == "")
                        throw new ArgumentException(LoadPack.StringFormat("Aucun plugin indiqué pour la tâche «{0}» !", this.Libelle));

                    this._PluginInfos = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName(this._PluginEntryName);
                    if (this._PluginInfos == null)
                        throw new ArgumentException(LoadPack.StringFormat("Le plugin «{0}» pour la tâche CRON souhaitée est introuvable !", this._PluginEntryName));
                }

                return this._PluginInfos;
            }
        }


        /// <summary>
        /// détermine si c'est une tâche en retard (une heure)
        /// </summary>
        public bool InLate
        {
            get
            {
                // The gap counts in both directions. With NextExecution at 06:00, a clock of 07:30
                // gives 1.5 hours and is late, and so is 04:30; a clock of 06:45 is not.
                return Math.Abs((DateTime.Now - NextExecution).TotalHours) > 1;
            }
        }

        private string _PluginEntryName = "";

        public string PluginEntryName
        {
            get { return this._PluginEntryName; }

            set
            {
                // Drops the cached descriptor so the next PluginInfos read looks up the new name.
                this._PluginEntryName = value;
                _PluginInfos = null;
            }
        }


        public int[] Minutes
        {
            get { return _Minutes; }
        }
        public int[] Heures
        {
            get { return _Heures; }
        }
        public int[] Jours
        {
            get { return _Jours; }
        }
        public int[] JdS
        {
            get { return _JdS; }
        }
        public int[] Mois
        {
            get { return _Mois; }
        }
        public int[] Annee
        {
            get { return _Annee; }
        }

        public string NoProfil = "";

        public string NoTache = "";

        public string SendReportTo = "";

        /// <summary>
        /// By default a report goes out only when the run fails, and progress is pushed through the
        /// OSD branch of SetProgression.
        /// </summary>
        public CronTabOptions Flags = CronTabOptions.SendOnlyWhenError | CronTabOptions.OSDInform;

        /// <summary>
        /// paramètres de la tâche, sous format XML
        /// </summary>
        public virtual string Config
        {
            get { return this._Config; }
            set { this._Config = value; }
        }

        /// <summary>
        /// nom du fichier de log qui sera écrit pour chaque exécution de tâche
        /// </summary>
        public virtual string LogName
        {
            // Run opens the per-run journal under this name, which by default is the plugin entry
            // name.
            get { return this.PluginEntryName; }
        }

        /// <summary>
        /// détermine si une log moderne doit être sauvegardé
        /// </summary>
        public virtual bool ModernLog
        {
            get { return false; }
        }

        /// <summary>
        /// nombre d'entrées dans la log au delas duquel, on envoie le lien pour télécharger la log
        /// </summary>
        public virtual int LogSendTrigger
        {
            // Compared with the journal's entry count in Run. With 0, any modern journal that has
            // at least one entry adds the download link to the report.
            get { return 0; }
        }


        /// <summary>
        /// Filled by the plugin's protected Run and by the public Run's error handling. IsError and
        /// Message choose and fill the report text, and Attachments are added to the report mail.
        /// </summary>
        public class CronTacheRunOutArgs
        {
            public bool IsError = false;
            public String Message = "";
            public readonly List<UMessageAttachment> Attachments = new List<UMessageAttachment>();
        }

        /// <summary>
        /// S'exécute sur l'appel du scheduler
        /// </summary>
        /// <param name="ctx">Les informations de la réplication</param>
        /// <param name="OutArgs">Informations en retour de process</param>
        protected virtual void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
        }

        /// <summary>
        /// Vérifie les droits des plugins et OEM, avant de
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        protected virtual bool CanExecute(ContexteReplicateur ctx)
        {
            // PluginInfos throws when the plugin can't be resolved, and the public Run catches
            // that as a task error. Otherwise the answer rests on the plugin's Control check
            // against the daemon licence and the context rights.
            if (this.PluginInfos == null)
                return true;

            // on vérifie d'abord si le plugin est bien contrôlable avec la licence du serveur
            if (this.PluginInfos.Control(ctx.Daemon.Licence, ctx.Rights) == false)
                return false;

            return true;
        }

        /// <summary>
        /// génération d'une sql REPLACE INTO ... pour cette tâche
        /// </summary>
        /// <returns></returns>
        public Instruction InstructionSave(DateTime? Maintenant = null)
        {
            // Both dates use Maintenant when given, else the current time. lastexecution takes
            // that instant and nextexecution the next matching slot after it, so saving a task
            // moves its next run forward from the save time. The libelle is stored in lower case,
            // and the lists are serialised by PutBloc with "*" for any value.
            Field[] Champs = new Field[]
            {
                new Field("no_profil", NoProfil),
                new Field("no_rep_replicateur", NoReplicateur),
                new Field("libelle", Libelle.ToLower()),
                new Field("minutes", PutBloc(this._Minutes)),
                new Field("heures", PutBloc(this._Heures)),
                new Field("jom", PutBloc(this._Jours)),
                new Field("mois", PutBloc(this._Mois)),
                new Field("annee", PutBloc(this._Annee)),
                new Field("jos", PutBloc(this._JdS)),
                new Field("operation", this._PluginEntryName),
                new RefXMLField("args", Config),
                new Field("options", Convert.ToString((int)this.Flags)),
                new Field("send_report_to", this.SendReportTo),
                new Field("nextexecution", StringSQL.FormatSQLUDateTime(GetNextExecution(Maintenant ?? DateTime.Now))),
                new Field("lastexecution", StringSQL.FormatSQLUDateTime(Maintenant ?? DateTime.Now)),
            };

            // A task not yet in the table has an empty NoTache and becomes an insert; a loaded
            // task becomes an update keyed on its number.
            if (NoTache=="")
                return new InstructionInsert("crontab", Champs);

            return new InstructionUpdate("crontab", Champs, NoTache);
        }

        /// <summary>
        /// demande d'effacement d'une tâche CRON
        /// </summary>
        /// <param name="Quarantaine"></param>
        /// <returns></returns>
        public Instruction InstructionDelete(String Quarantaine)
        {
            // Forwards to the static overload with this task's number, so the same "0" rule picks
            // the quarantine type.
            return InstructionDelete(NoTache, Quarantaine);
        }


        /// <summary>
        /// demande d'effacement d'une tâche CRON
        /// </summary>
        /// <returns></returns>
        public Instruction InstructionDelete()
        {
            // Without a quarantine argument the deletion always uses the Interdit type.
            TypeQuarantaine Q = TypeQuarantaine.Interdit;
            return new InstructionQuarantaine("crontab", NoTache, Q);
        }

        public static Instruction InstructionDelete(String numero, String Quarantaine)
        {
            TypeQuarantaine Q = TypeQuarantaine.Interdit;

            // Only the exact string "0" keeps Interdit; any other value, including an empty
            // string, selects Obligatoire.
            if (Quarantaine != "0")
                Q = TypeQuarantaine.Obligatoire;

            return new InstructionQuarantaine("crontab", numero, Q);
        }

        #region gestion des dates (propriété de sauvegarde des properiétés
        /// <summary>
        /// création d'une tache en fonction de son opération
        /// </summary>
        /// <param name="PluginEntryName"></param>
        /// <returns></returns>
        public static CronTache CreateFromOperation(String PluginEntryName)
        {
            // The plugin entry name selects the concrete class. Activator.CreateInstance needs a
            // public parameterless constructor on CallEntry, and the cast below rejects any type
            // that does not derive from CronTache.
            PlugIns.PluginCronTache p = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName(PluginEntryName);
            if (p == null)
                throw new ArgumentException(LoadPack.StringFormat("Le plugin «{0}» pour la tâche CRON souhaitée est introuvable !", PluginEntryName));

            object o = Activator.CreateInstance(p.CallEntry);

            CronTache ct = o as CronTache;
            if (ct == null)
                throw new ArgumentException(LoadPack.StringFormat("Le plugin de la tâche cron «{0}» n'est pas correct ou n'a pas été trouvé !", p.Name));

            // Setting the backing field directly is enough because a fresh instance has no cached
            // descriptor yet; PluginInfos loads it lazily from this name.
            ct._PluginEntryName = PluginEntryName;

            return ct;
        }

        public static String GetSQLFields(String alias_crontab)
        {
            // Each column is aliased as "<alias>_<column>", and LoadCronFromDataReader reads by
            // exactly these names, so a column added or renamed here must change there too. Both
            // last-execution columns go through UPPER. nextexecution is not selected, because
            // loading recomputes it.
            return String.Format(
                "{0}.no_crontab AS {0}_no_crontab, "
              + "{0}.no_profil AS {0}_no_profil, "
              + "{0}.libelle AS {0}_libelle, "
              + "{0}.operation AS {0}_operation, "
              + "{0}.args AS {0}_args, "
              + "{0}.options AS {0}_options, "
              + "UPPER({0}.lastexecution) AS {0}_lastexecution, "
              + "{0}.minutes AS {0}_minutes, "
              + "{0}.heures AS {0}_heures, "
              + "{0}.jom AS {0}_jom, "
              + "{0}.mois AS {0}_mois, "
              + "{0}.annee AS {0}_annee, "
              + "{0}.jos AS {0}_jos, "
              + "{0}.no_rep_replicateur AS {0}_no_rep_replicateur, "
              + "{0}.send_report_to AS {0}_send_report_to, "
              + "UPPER({0}.lastexecution_we) AS {0}_lastexecution_we",
              alias_crontab
            );

        }

        public static CronTache[] LoadFromNo(ProgressTraitment LoadTraitment, System.Data.IDbConnection SqlConnection, params String[] Nos)
        {
            List<CronTache> Taches = new List<CronTache>();

            // StringSQL.GenerationINCote builds the quoted IN list. The rows are turned into tasks
            // by the static callback, which receives the result list through ContextReturnData.
            SQLDirectReader query = new SQLDirectReader(SqlConnection,
                "SELECT " + GetSQLFields("c") + " FROM crontab AS c WHERE c.no_crontab IN (" + StringSQL.GenerationINCote(Nos) + ")"
            );

            query.ContextReturnData = Taches;
            query.DatasTraitment += loadCronTache_DatasTraitment;
            query.Execute(LoadTraitment);

            return Taches.ToArray();
        }

        static void loadCronTache_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            List<CronTache> Taches = (List<CronTache>)Reader.ContextReturnData;

            while (SqlDataResult.DataReader.Read())
            {
                // Checked on every row so a cancelled load stops between rows.
                Reader.CancelCheck();

                // Any failing row is skipped silently, for example an unknown plugin, a
                // non-numeric schedule value or a null column. The returned array can therefore
                // hold fewer tasks than numbers requested.
                try
                {
                    CronTache Ct = LoadCronFromDataReader(SqlDataResult.DataReader, "c");
                    Taches.Add(Ct);
                }
                catch { }

            }
        }

        /// <summary>
        /// chargement d'un tache cron depuis un IDataReader
        /// </summary>
        /// <param name="DataReader"></param>
        /// <param name="alias_crontab"></param>
        /// <returns></returns>
        public static CronTache LoadCronFromDataReader(System.Data.IDataReader DataReader, String alias_crontab)
        {
            // The object is built from the operation column first, so it is the plugin's subclass
            // before any other column is copied in.
            CronTache Ctache = CreateFromOperation(DataReader.GetString(DataReader.GetOrdinal(alias_crontab+"_operation")));

            Ctache.NoTache = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_no_crontab"));
            Ctache.NoReplicateur = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_no_rep_replicateur"));
            Ctache.NoProfil = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_no_profil"));

            Ctache.Libelle = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_libelle"));
            Ctache.Config = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_args"));
            // The stored integer is cast straight to the flag set, so unknown bits are kept as
            // they are.
            Ctache.Flags = (CronTabOptions)DataReader.GetInt32(DataReader.GetOrdinal(alias_crontab + "_options"));
            Ctache.LastExecution = StringSQL.FromSQLUDateTime(DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_lastexecution")));
            // The same lastexecution_we column feeds both fields, parsed once by each of the two
            // StringSQL parsers.
            Ctache._LastExecutionWithoutError = StringSQL.FromSQLUDateTime(DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_lastexecution_we")));
            Ctache._LastExecutionWithoutErrorBase = StringSQL.FromSQLDateTime(DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_lastexecution_we")));
            Ctache.SendReportTo = DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_send_report_to"));

            // The six-argument overload also sets NextExecution from the current time; the line
            // further down overwrites that value from LastExecution.
            Ctache.SetDateString(
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_minutes")),
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_heures")),
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_jom")),
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_jos")),
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_mois")),
                            DataReader.GetString(DataReader.GetOrdinal(alias_crontab + "_annee"))
            );

            // If the stored year is earlier than the previous calendar year, the last execution
            // becomes one year before now. This bounds how far back the next-execution search
            // below starts.
            if (Ctache.LastExecution.Year < DateTime.Now.Year - 1)
                Ctache.LastExecution = DateTime.Now.AddYears(-1);

            // The next slot is counted from the last run, not from now. A slot missed while the
            // service was stopped gives a NextExecution in the past, and InLate reports it once it
            // is more than an hour behind.
            Ctache.NextExecution = Ctache.GetNextExecution(Ctache.LastExecution);

            return Ctache;
        }

        /// <summary>
        /// création de la/les tâches CRON par défaut pour un nouveau réplicateur
        /// </summary>
        /// <param name="No_Profil"></param>
        /// <param name="User"></param>
        /// <param name="IsMaster"></param>
        /// <returns></returns>
        public static Instructions CreateCronTaskForNewRep(String No_Profil, String User, bool IsMaster)
        {
            // Builds plain CronTache objects that are only saved here. Their NoTache is empty, so
            // InstructionSave yields inserts; the plugin class is only created when the rows are
            // loaded back.
            Instructions l = new Instructions();

            CronTache ctache = new CronTache();
            ctache.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.PurgeTempFiles";
            ctache.Flags |= CronTabOptions.SystemTask;
            // Argument order is minute, hour, day of month, day of week, month, year, so this runs
            // at 00:00 every day.
            ctache.SetDateString("0", "0", "*", "*", "*", "*");

            ctache.NoProfil = No_Profil;
            ctache.Libelle = LoadPack.Translate("Purge du répertoire temporaire");
            l.Add(ctache.InstructionSave());

            if (IsMaster)
            {
                ctache = new CronTache();
                ctache.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.SearchUpdate";
                // SendOnlyWhenError is already in the default flags, so adding it again changes
                // nothing; SystemTask is the new bit. This task is only created when IsMaster is
                // true.
                ctache.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
                ctache.SendReportTo = User;
                // Minute 0, hour 6, day of week 1: Mondays at 06:00, since 0 is Sunday, as in
                // DayOfWeek.
                ctache.SetDateString("0", "6", "*", "1", "*", "*");

                ctache.NoProfil = No_Profil;
                ctache.Libelle = LoadPack.Translate("Recherche de mises à jour");
                l.Add(ctache.InstructionSave());
            }


            ctache = new CronTache();
            ctache.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.RepostOperations";
            ctache.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
            // Every day at 22:00.
            ctache.SetDateString("0", "22", "*", "*", "*", "*");
            ctache.NoProfil = No_Profil;
            ctache.Libelle = LoadPack.Translate("Remise en exploitation des opérations râtées");
            l.Add(ctache.InstructionSave());

            ctache = new CronTache();
            ctache.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.BDDMaintenance";
            ctache.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
            // Mondays at 07:00, one hour after the update search on master services.
            ctache.SetDateString("0", "7", "*", "1", "*", "*");
            ctache.NoProfil = No_Profil;
            ctache.Libelle = LoadPack.Translate("Maintenance hebdomadaire de la base");
            l.Add(ctache.InstructionSave());

            return l;
        }
        /// <summary>
        /// vérification des bits des propriétés c#
        /// </summary>
        /// <param name="table"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool bit_is_set(int[] table, int value)
        {
            // A missing or empty list accepts every value, which is how "*" behaves.
            if (table == null || table.Length == 0)
                return true;

            foreach (int i in table)
            {
                if (i == value)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Obtention de la date suivante du prochain cron
        /// </summary>
        /// <param name="LastExecution"></param>
        /// <returns></returns>
        public DateTime GetNextExecution(DateTime LastExecution)
        {
            // Seconds are dropped and the search starts one minute later. Any real result is
            // therefore strictly after the minute of LastExecution, even if that minute itself
            // matches.
            DateTime LastExecutionReference = new DateTime(LastExecution.Year, LastExecution.Month, LastExecution.Day, LastExecution.Hour, LastExecution.Minute, 0);
            DateTime Next = LastExecutionReference.AddMinutes(1);

            // These hold the first listed minute and hour, or 0 when unrestricted. Whenever a step
            // rolls over to a new hour or day, the time is reset to them, which is the earliest
            // allowed time of that hour or day.
            int minSansMin = 0;
            int hSansH = 0;
            bool Inf;
            // on cherche la bonne minute
            if (_Minutes != null && _Minutes.Length != 0)
            {
                Inf = false;
                minSansMin = _Minutes[0];
                // The scan takes the first entry at or above the current minute, so it finds the
                // earliest slot only when the list is in ascending order. With minutes {0,30} and
                // a start at 10:31, nothing fits.
                for (int i = 0; i < _Minutes.Length; i++)
                {
                    if (Next.Minute<=_Minutes[i])
                    {
                        Inf=true;
                        Next = new DateTime(Next.Year, Next.Month, Next.Day, Next.Hour, _Minutes[i], 0);
                        break;
                    }
                }
                // The scan found nothing, so the result moves to the next hour at the first listed
                // minute; in the example, 11:00. AddHours carries past midnight into the next day.
                if (Inf == false)
                    Next = new DateTime(Next.Year, Next.Month, Next.Day, Next.Hour, minSansMin, 0).AddHours(1);
            }
            // on cherche la bonne heure
            if (_Heures != null && _Heures.Length != 0)
            {
                Inf = false;
                hSansH = _Heures[0];
                for (int i = 0; i < _Heures.Length; i++)
                {

                    // A strictly later listed hour resets the minute to the first listed one; an
                    // equal hour keeps the minute found above. Tracing minute 0, hour 6 from
                    // Wednesday 10:31: the minute step gives 11:00, no hour is at or above 11, so
                    // the next line gives Thursday 06:00.
                    if (Next.Hour < _Heures[i])
                    {
                        Inf = true;
                        Next = new DateTime(Next.Year, Next.Month, Next.Day, _Heures[i], minSansMin, 0);

                        break;
                    }
                    else if (Next.Hour == _Heures[i])
                    {
                        Inf = true;
                        break;
                    }
                }

                if (Inf == false)
                    Next = new DateTime(Next.Year, Next.Month, Next.Day, hSansH, minSansMin, 0).AddDays(1);

            }


            // Each pass checks the year, then steps day by day until NeedExecute accepts. The loop
            // repeats only when the year step jumped forward, so the days are checked again in the
            // new year.
            do
            {
                Inf = false;
                // on cherche la date
                if (_Annee != null && _Annee.Length != 0) // annee
                {
                    bool b = false;
                    for (int i = 0; i < _Annee.Length; i++)
                    {
                        if (Next.Year < _Annee[i])
                        {
                            Inf = true;
                            b = true;
                            Next = new DateTime(_Annee[i], 1, 1, hSansH, minSansMin, 0);
                            break;
                        }
                        else if (Next.Year == _Annee[i])
                        {
                            b = true;
                            break;
                        }
                    }

                    // If no listed year is at or after the candidate, or the candidate is more
                    // than 20 years past now, the year-2000 value comes back as a sentinel. Run
                    // treats any result not after year 2000 as no further execution.
                    if (!b || Next.Year > DateTime.Now.Year + 20)
                        return new DateTime(2000, 1, 1);
                }




                // verif du jour/mois/jourdelasemaine, on continue a boucler tant que nécessité
                if ((_JdS != null && _JdS.Length != 0) || (_Jours != null && _Jours.Length != 0) || (_Mois != null && _Mois.Length != 0))
                {
                    // 1461 days is four years including one leap day. A schedule that can never
                    // match, such as day 31 with month 2, runs past this limit and returns the
                    // sentinel.
                    int allos = 0; // securité ( on boucle pas plus que 4 ans de jours)

                    // NeedExecute tests all six fields, minute and hour included. Each step below
                    // resets the time to hSansH:minSansMin, which always satisfies the minute and
                    // hour lists, so only the date decides. Continuing the Monday-06:00 trace:
                    // Thursday, Friday, Saturday and Sunday fail, and Monday 06:00 is returned.
                    while (!NeedExecute(Next))
                    {
                        if (allos++ > 1461)
                            return new DateTime(2000, 1, 1);

                        Next = new DateTime(Next.Year, Next.Month, Next.Day, hSansH, minSansMin, 0).AddDays(1);
                    }
                }

            } while (Inf == true);

            return Next;
        }

        /// <summary>
        /// vérifie si la tache doit s'executer à l'instant T (seconde près)
        /// </summary>
        /// <returns></returns>
        public bool NeedExecute(DateTime Now)
        {

            // An instant matches only if every field accepts it. Empty lists accept anything, so a
            // task whose lists are all "*" matches every minute.
            lock (ObjSyncCron)
            {
                if (
                                         bit_is_set(_Minutes, Now.Minute) &&
                                         bit_is_set(_Heures, Now.Hour) &&
                                         bit_is_set(_Mois, Now.Month) && // check mois
                                         bit_is_set(_Annee, Now.Year) && // check année

                                         bit_is_set(_JdS, (int)Now.DayOfWeek) && // check jour de la semaine
                                         bit_is_set(_Jours, Now.Day) // check jour du mois
                                      )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// indique si la tâche doit s'exécuter sur un interval
        /// </summary>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <returns></returns>
        public bool NeedExecute(System.DateTime Start, System.DateTime End)
        {
            // True when the first slot after Start falls in (Start, End]. With a 06:00 schedule,
            // Start 05:59:30 truncates to 05:59 and then moves to 06:00, so an End of 06:00
            // returns true. The sentinel is never after a real Start, so it returns false.
            System.DateTime tTime = GetNextExecution(Start);

            if (tTime > Start && tTime <= End)
                return true;

            return false;
        }

        /// <summary>
        /// conversion d'une propriété en string à int[]
        /// </summary>
        /// <param name="Str"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private int[] MakeConsistent(string Str, int min, int max)
        {
            // Only "*" means unrestricted; every other value must be a comma list of integers.
            if (Str == "*")
                return null;

            string[] NNa = Str.Split(',');
            int[] NNb = new int[NNa.Length];

            for (int i = 0; i < NNa.Length; i++)
            {
                // Convert.ToInt32 tolerates spaces around a number but throws FormatException on
                // an empty token or a range such as "1-5". SetDateString does not catch that.
                NNb[i] = Convert.ToInt32(NNa[i]);

                if (min > -1 && max > -1)
                {
                    // An out-of-range value is replaced by the lower bound rather than rejected,
                    // so minutes "5,75" become {5,0}. The year field passes -1 for both bounds and
                    // skips this check.
                    if (NNb[i] < min || NNb[i] > max)
                        NNb[i] = min;
                }
            }

            return NNb;
        }

        /// <summary>
        /// définitino d'une nouvelle date d'éxécution
        /// </summary>
        /// <param name="DateString"></param>
        public void SetDateString(string DateString)
        {
            lock (ObjSyncCron)
            {
                // Tokens go in the order minutes, hours, day of month, month, year, day of week,
                // which matches GetDateString. Fewer than six tokens throws
                // IndexOutOfRangeException, and a double space yields an empty token that
                // MakeConsistent rejects.
                string[] TableStr = DateString.Split(' ');

                _Minutes = MakeConsistent(TableStr[0], 0, 59); // minutes	(valeurs possible :  0-59 * ou liste par virgules)
                _Heures = MakeConsistent(TableStr[1], 0, 23); // heures	(valeurs possible :  0-23 * ou liste par virgules)
                _Jours = MakeConsistent(TableStr[2], 1, 31); // jours	(valeurs possible :  1-31 * ou liste par virgules)
                _Mois = MakeConsistent(TableStr[3], 1, 12); // mois	(valeurs possible :   1-12 * ou liste par virgules)
                _Annee = MakeConsistent(TableStr[4], -1, -1); // annee	(valeurs possible :   * ou liste par virgules)
                _JdS = MakeConsistent(TableStr[5], 0, 6); // jour de la semaine 	(valeurs possible :   0-6 * ou liste par virgules où les nombres correspondent à un jour de la semaine dans cet ordre là : dim,lun,mar,mer,jeu,ven,sam

                // The next run is counted from the current time, not from LastExecution.
                this.NextExecution = this.GetNextExecution(System.DateTime.Now);
            }
        }
        /// <summary>
        /// définition d'une nouvelle date d'éxécution avec chaque propriété en paramètre
        /// </summary>
        /// <param name="MinutePart"></param>
        /// <param name="HeurePart"></param>
        /// <param name="JourDuMoisPart"></param>
        /// <param name="JourSemainePart"></param>
        /// <param name="MoisPart"></param>
        /// <param name="AnneePart"></param>
        public void SetDateString(string MinutePart, string HeurePart, string JourDuMoisPart, string JourSemainePart, string MoisPart, string AnneePart)
        {
            // Unlike the one-string overload, the parameters put day of week before month and
            // year, so a caller must pass them in this signature's order.
            lock (ObjSyncCron)
            {
                _Minutes = MakeConsistent(MinutePart, 0, 59); // minutes	(valeurs possible :  0-59 * ou liste par virgules)
                _Heures = MakeConsistent(HeurePart, 0, 23); // heures	(valeurs possible :  0-23 * ou liste par virgules)
                _Jours = MakeConsistent(JourDuMoisPart, 1, 31); // jours	(valeurs possible :  1-31 * ou liste par virgules)
                _Mois = MakeConsistent(MoisPart, 1, 12); // mois	(valeurs possible :   1-12 * ou liste par virgules)
                _Annee = MakeConsistent(AnneePart, -1, -1); // annee	(valeurs possible :   * ou liste par virgules)
                _JdS = MakeConsistent(JourSemainePart, 0, 6); // jour de la semaine 	(valeurs possible :   0-6 * ou liste par virgules où les nombres correspondent à un jour de la semaine

                this.NextExecution = this.GetNextExecution(System.DateTime.Now);
            }
        }
        /// <summary>
        /// permet d'obtenir une string à partir d'un int[]
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        private string PutBloc(int[] bits)
        {
            // Inverse of MakeConsistent: null or empty gives "*", and {0,30} builds ",0,30" and
            // drops the leading comma to give "0,30".
            if (bits == null || bits.Length == 0)
                return "*";

            String ret = "";
            foreach (int i in bits)
            {
                ret += "," + i.ToString();
            }

            return ret.Substring(1);
        }

        /// <summary>
        /// récupération sous forme d'une chaîne de caractère les properiétés de date d'exécution
        /// </summary>
        /// <returns></returns>
        public string GetDateString()
        {
            lock (ObjSyncCron)
            {
                // A single space joins the fields in the order the one-string SetDateString reads
                // them, so the output can be fed back to it.
                return PutBloc(_Minutes) + " " + PutBloc(_Heures) + " " + PutBloc(_Jours) + " " + PutBloc(_Mois) + " " + PutBloc(_Annee) + " " + PutBloc(_JdS);
            }
        }

        #endregion

        #region gestion des upload de fichiers
        /// <summary>
        /// Raised only while _SendFTP uploads, with a percentage scaled to the number of files.
        /// </summary>
        public event UploadProgressEventHandler UploadProgress;

        public class UploadProgressEventArgs
        {
            public int PercentProgress = 0;
            public string RemoteFileName = "";

            public UploadProgressEventArgs(string RemoteFile, int Progress)
            {
                this.PercentProgress = Progress;
                this.RemoteFileName = RemoteFile;
            }
        }

        public delegate void UploadProgressEventHandler(CronTache Tache, UploadProgressEventArgs Args);

        /// <summary>
        /// envoi des fichiers résultats sur le support indiqué par l'URL (ftp, répertoire, message interne ou email)
        /// </summary>
        public void SendFiles(ContexteReplicateur ctx, VNWURL UploadURL, string EmailAddress, string NoDestinataire, string Destinataires, string Subject, string Body, string[] ResultsFiles, string[] ResultsFinalNames, bool DeleteFiles, bool Compression)
        {
            try
            {
                // Each result file needs a final name at the same index. A mismatch raises a coded
                // exception, which the catch below wraps like any other failure.
                if (ResultsFiles.Length != ResultsFinalNames.Length)
                    throw new UEG_Exception(16777344);

                // compression de chaque fichier dans une archive zip
                if (Compression)
                {
                    // Empty entries mark slots with no file and stay empty through every step.
                    for (int i = 0; i < ResultsFiles.Length; i++)
                    {
                        if (ResultsFiles[i] == "")
                            continue;

                        FileInfo source = new FileInfo(ResultsFiles[i]);
                        // The file is first renamed to its final name in its own folder so the zip
                        // entry carries that name. Any file already there is deleted first, and
                        // errors from that delete are ignored.
                        string renamedFile = source.DirectoryName + "\\" + ResultsFinalNames[i];
                        try
                        {
                            File.Delete(renamedFile);
                        }
                        catch { }
                        File.Move(ResultsFiles[i], renamedFile);

                        FileInfo renamed = new FileInfo(renamedFile);
                        string zipName;
                        // The zip name is the final name cut at its first dot, so
                        // "export.final.csv" gives "export.zip"; a name without a dot just gains
                        // ".zip".
                        if (renamed.Name.IndexOf('.') >= 0)
                            zipName = renamed.Name.Substring(0, renamed.Name.IndexOf('.')) + ".zip";
                        else
                            zipName = renamed.Name + ".zip";

                        string zipFile = source.DirectoryName + "\\" + zipName;
                        FileStream zipStream = new FileStream(zipFile, FileMode.Create);
                        try
                        {
                            // The archive is written without a password and closed before its
                            // stream; the nested finally blocks close both even if adding the file
                            // throws.
                            ZipSecurizedArchive archive = new ZipSecurizedArchive(zipStream);
                            archive.Password = null;
                            try
                            {
                                archive.AddFile(renamedFile, ResultsFinalNames[i]);
                            }
                            finally
                            {
                                archive.Close();
                            }
                        }
                        finally
                        {
                            zipStream.Close();
                        }

                        try
                        {
                            // Once zipped, the renamed file is removed and the arrays point at the
                            // zip. Delivery and the DeleteFiles cleanup then work only on the zip.
                            File.Delete(renamedFile);
                        }
                        catch { }

                        ResultsFiles[i] = zipFile;
                        ResultsFinalNames[i] = zipName;
                    }
                }

                // A protocol that matches no case sends nothing and raises no error.
                switch (UploadURL.Protocol.ToLower())
                {
                    // Every FTP variant, and imap and imaps as well, are handed to _SendFTP.
                    case "sftp":
                    case "pftps":
                    case "ftps":
                    case "pftp":
                    case "ftp":
                    case "imap":
                    case "imaps":
                        _SendFTP(ctx, UploadURL, ResultsFiles, ResultsFinalNames);
                        break;

                    case "file":
                        // Alternate separators become the platform separator, and one is appended
                        // when missing, so names can be added straight onto the folder path.
                        string directory = UploadURL.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        if (directory.Length > 0 && directory[directory.Length - 1] != Path.AltDirectorySeparatorChar && directory[directory.Length - 1] != Path.DirectorySeparatorChar)
                            directory += Path.DirectorySeparatorChar.ToString();

                        for (int i = 0; i < ResultsFiles.Length; i++)
                        {
                            if (ResultsFiles[i] != "")
                            {
                                // File.Delete does not throw for a missing file, so an existing
                                // target is replaced. After File.Move the source is gone, and the
                                // DeleteFiles cleanup finds nothing to remove.
                                File.Delete(directory + ResultsFinalNames[i]);
                                File.Move(ResultsFiles[i], directory + ResultsFinalNames[i]);
                            }
                        }
                        break;

                    case "imsg":
                        // The array keeps one slot per result, so empty entries leave null slots.
                        UMessageAttachment[] attachments = new UMessageAttachment[ResultsFiles.Length];
                        for (int i = 0; i < ResultsFiles.Length; i++)
                        {
                            if (ResultsFiles[i] != "")
                                attachments[i] = UMessageAttachment.CreateFromFile(ResultsFiles[i], ResultsFinalNames[i], null, false);
                        }

                        // Destinataires is a semicolon-separated list, split as is without
                        // trimming.
                        ctx.Daemon.SendUMessage(ctx, Subject, Body, Destinataires.Split(';'), LoadPack.Translate("Rapports de tâches"), attachments, LoadPack.Translate("Robot de tâche automatisées"));
                        break;

                    case "email":
                        norroZo.IMail.UMessage mail = new norroZo.IMail.UMessage();
                        // EmailAddress is split on semicolons and each address is trimmed before
                        // it is added.
                        foreach (string address in EmailAddress.Split(';'))
                            mail.AddRecipient(address.Trim());

                        mail.Subject = Subject;
                        mail.BigBody = Body;

                        if (ResultsFiles != null)
                        {
                            for (int i = 0; i < ResultsFiles.Length; i++)
                                if (ResultsFiles[i] != "")
                                    mail.AddAttachment(UMessageAttachment.CreateFromFile(ResultsFiles[i], ResultsFinalNames[i], null, false), "", default(UMessageAttachmentZipMethod), null);
                        }

                        mail.Send(ctx, null);
                        break;
                }
            }
            catch (Exception err)
            {
                // Every failure, including the length check, is rethrown with the protocol in the
                // message and the original exception as inner.
                throw new Exception(LoadPack.StringFormat("Erreur lors de la sauvegarde du résultat sur le support choisi ({0})", UploadURL.Protocol.ToLower()), err);
            }
            finally
            {
                // Runs even after a failure. File.Exists skips files that were already moved, so
                // only what is still at the recorded paths is deleted.
                if (DeleteFiles)
                {
                    for (int i = 0; i < ResultsFiles.Length; i++)
                    {
                        if (ResultsFiles[i] != "" && File.Exists(ResultsFiles[i]))
                            File.Delete(ResultsFiles[i]);
                    }
                }
            }
        }

        /// <summary>
        /// envoi des fichiers résultats sur un serveur ftp
        /// </summary>
        private void _SendFTP(ContexteReplicateur ctx, VNWURL UploadURL, string[] ResultsFiles, string[] ResultsFinalNames)
        {
            // The client uses the daemon's proxy settings and the URL's protocol and credentials,
            // and logs in before anything else.
            FtpClient client = new FtpClient(ctx.Daemon.Config.Proxy);
            client.TmpCSV = TmpCSV;
            client.SansBuffer = SansBuffer;
            client.URL = UploadURL;
            client.Login(ctx.ProgressTraitment);

            if (UploadProgress != null)
            {
                // Each file's percentage is divided by the number of files, using integer
                // division. With three files, one at 60% reports 20, so the value reflects one
                // file's share rather than a running total.
                client.UploadProgress += new FtpClient.UploadProgressEventHandler((FtpClient Client, FtpClient.UploadProgressEventArgs Args) =>
                {
                    if (ResultsFiles.Length != 0)
                        UploadProgress(this, new UploadProgressEventArgs(Args.RemoteFileName, Args.PercentProgress / ResultsFiles.Length));
                });
            }

            try
            {
                // suppression des fichiers temporaires restés sur le serveur
                List<string> tmpFiles = new List<string>();
                // Leftover temporary files on the server are deleted first, matching the temporary
                // extension in both lower and upper case.
                tmpFiles.AddRange(client.GetFileList(ctx.ProgressTraitment, "*." + client.GetExtentionTmp()));
                tmpFiles.AddRange(client.GetFileList(ctx.ProgressTraitment, "*." + client.GetExtentionTmp().ToUpper()));
                foreach (string tmpFile in tmpFiles)
                    client.DeleteRemoteFile(ctx.ProgressTraitment, tmpFile);

                // Files are staged in a per-task folder named after NoTache, so tasks do not mix
                // their uploads.
                string workDirectory = ctx.TmpExePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "update-" + NoTache;
                Directory.CreateDirectory(workDirectory);

                for (int i = 0; i < ResultsFiles.Length; i++)
                {
                    if (ResultsFiles[i] != "")
                    {
                        try
                        {
                            File.Delete(workDirectory + Path.DirectorySeparatorChar + ResultsFinalNames[i]);
                        }
                        catch { }

                        // The originals are copied, not moved; SendFiles removes them later only
                        // when DeleteFiles is set.
                        File.Copy(ResultsFiles[i], workDirectory + Path.DirectorySeparatorChar + ResultsFinalNames[i]);
                        ctx.ProgressTraitment.CancelCheck();
                    }
                }

                ctx.ProgressTraitment.CancelCheck();

                // Every file in the staging folder is uploaded, not only those of this call. A
                // staged copy is deleted only after Upload returns, so a file left by an earlier
                // failed upload goes out with the next call.
                foreach (string file in Directory.GetFiles(workDirectory))
                {
                    if (file != "")
                    {
                        FileInfo info = new FileInfo(file);
                        try
                        {
                            // The remote copy is removed first so the upload does not collide with
                            // an existing file; errors such as a missing file are ignored.
                            client.DeleteRemoteFile(ctx.ProgressTraitment, info.Name);
                            ctx.ProgressTraitment.CancelCheck();
                        }
                        catch { }

                        client.Upload(ctx.ProgressTraitment, info.FullName, info.Name);
                        info.Delete();
                        ctx.ProgressTraitment.CancelCheck();
                    }
                }
            }
            finally
            {
                // The connection is closed whether the uploads succeed or fail.
                client.Close();
            }
        }
        #endregion

        #region Progression
        private void SetProgression(ContexteReplicateur ctx, int progression)
        {
            // Clamped to 0–100 before it is passed to the daemon.
            if (progression > 100)
                progression = 100;

            if (progression < 0)
                progression = 0;

            String Libelle = FormatString.Style(this.Libelle);

            // With more than one step and a valid current index, the step title is added on a
            // second line, for example the task label followed by "(step title)".
            if (ctx.ProgressTraitment.Stats.CurrentStepIndex < ctx.ProgressTraitment.Stats.NbSteps
                && ctx.ProgressTraitment.Stats.NbSteps > 1)
            {
                String subTitle = ctx.ProgressTraitment.Stats[ctx.ProgressTraitment.Stats.CurrentStepIndex].Title;
                if (subTitle != "")
                    Libelle += "\n(" + subTitle + ")";
            }

            // OSDInform takes priority over ConsoleInform. With neither flag set, no progress is
            // pushed.
            if ((this.Flags & CronTabOptions.OSDInform) > 0)
                ctx.Daemon.PushProgression(ctx.ProgressTraitment, Libelle, progression);
            else if ((this.Flags & CronTabOptions.ConsoleInform) > 0)
                ctx.Daemon.PushProgression(ctx.ProgressTraitment, Libelle, this.NoProfil, progression);
        }
        #endregion

        #region Run
        /// <summary>
        /// éxécution des taches
        /// </summary>
        /// <param name="originalCtx"></param>
        /// <returns></returns>
        public string Run(ContexteReplicateur originalCtx, string ServiceName)
        {
            ContexteReplicateur ctx;
            CronTacheRunOutArgs OutArgs = new CronTacheRunOutArgs();
            DateTime DateDeb = DateTime.Now;
            DateTime DateFin;

            ULog Journal = null;


            // The sub-progress shares the parent's log store and is registered under the parent.
            // The task runs in a fresh context built on it, so its steps and progress are kept
            // apart from the caller's.
            ProgressTraitment sousTraitment = new ProgressTraitment(originalCtx.ProgressTraitment.Logs);
            try
            {
                try
                {
                    originalCtx.ProgressTraitment.Register(sousTraitment);
                    ctx = new ContexteReplicateur(sousTraitment, originalCtx);

                    ProgressStats.ChangeGeneralProgressionEventHandler changeProgression = new ProgressStats.ChangeGeneralProgressionEventHandler((stat, perc) =>
                    {
                        SetProgression(ctx, perc);
                    });

                    // Steps are cleared before the handler is attached, so the task starts with an
                    // empty step list.
                    ctx.ProgressTraitment.Stats.ClearSteps();

                    ctx.ProgressTraitment.Stats.ChangeGeneralProgression += changeProgression;

                    try
                    {
                        try
                        {
                            SetProgression(ctx, 0);

                            // A failed rights check throws a coded exception, which the catch
                            // below records as a task error.
                            if (this.CanExecute(ctx) == false)
                                throw new UEG_Exception(33554581);

                            // The task runs unless DoNotIfInLate is set and InLate is true; in
                            // that case a translated error becomes the run's result.
                            if (
                                ((Flags & CronTabOptions.DoNotIfInLate) == 0) || (InLate == false)
                            )
                            {

                                // A journal named by LogName is opened for this run and made the
                                // context's current log only for the duration of the plugin's Run.
                                Journal = ctx.Logs.OpenLog(this.LogName, onlyIfNotExist: false, forcerInScopeOnly: true);
                                using (ctx.UseLog(Journal))
                                {
                                    if ((Flags & CronTabOptions.DebugMode) != 0)
                                        Journal.DebugMode = true;

                                    this.Run(ctx, OutArgs);
                                }
                            }
                            else
                                throw new Exception(LoadPack.Translate("Exécution de la tâche annulée car elle a plus d'une heure de retard sur l'horaire prévu"));
                        }
                        catch (Exception err)
                        {
                            // Any failure in the checks or the plugin becomes the outcome rather
                            // than propagating. ToString keeps the exception type and stack trace
                            // in the report text.
                            OutArgs.IsError = true;
                            OutArgs.Message = err.ToString();
                        }
                        finally
                        {
                            // Progress always ends at 100, even when the task failed.
                            SetProgression(ctx, 100);
                        }
                    }
                    finally
                    {
                        // The handler captures the sub-context, so it is detached before that
                        // context is dropped.
                        ctx.ProgressTraitment.Stats.ChangeGeneralProgression -= changeProgression;
                    }

                    DateFin = DateTime.Now;
                }
                finally
                {
                    // Always runs: the sub-progress is removed from the parent, and the parent's
                    // logs are attached to the parent's progress again.
                    originalCtx.ProgressTraitment.Unregister(sousTraitment);
                    ctx = originalCtx;
                    originalCtx.Logs.AttachTraitment(ctx.ProgressTraitment);
                }

                // Only tasks that exist in crontab have a row to update.
                if (this.NoTache != "")
                {
                    ctx = originalCtx;
                    try
                    {
                        Fields a = new Fields();

                        // Both dates record when the run started, not when it ended.
                        LastExecution = DateDeb;
                        a.Add(new Field("lastexecution", StringSQL.FormatSQLUDateTime(LastExecution)));

                        // lastexecution_we moves only on success. After a failure it is rewritten
                        // only if _MoveDate was set, which keeps its current value.
                        if (OutArgs.IsError == false)
                        {
                            this.LastExecutionWithoutError = DateDeb;
                            a.Add(new Field("lastexecution_we", StringSQL.FormatSQLUDateTime(LastExecutionWithoutError)));
                        }
                        else if (this._MoveDate)
                            a.Add(new Field("lastexecution_we", StringSQL.FormatSQLUDateTime(LastExecutionWithoutError)));

                        // calcul de la prochaine exec n'est utile que pour les tâches qui se relance , sinon on supprime la tâche
                        DateTime tmpNext = GetNextExecution(DateTime.Now);
                        a.Add(new Field("nextexecution", StringSQL.FormatSQLUDateTime(tmpNext)));

                        Operation o = new Operation();

                        Instruction inst = null;
                        // A real next date keeps the row. The year-2000 sentinel deletes it only
                        // when DeleteAfterExecution is set; otherwise the row is updated and
                        // stores the sentinel as its next execution.
                        if (tmpNext.Year > 2000)
                        {
                            inst = new InstructionUpdate("crontab", a, this.NoTache);
                            ((InstructionUpdate)inst).Erreur = false;
                            ((InstructionUpdate)inst).DNRAM = true;
                        }
                        else if ((Flags & CronTabOptions.DeleteAfterExecution) != 0)
                        {
                            inst = new InstructionDelete("crontab", this.NoTache);
                            ((InstructionDelete)inst).Erreur = false;
                        }
                        else
                        {
                            inst = new InstructionUpdate("crontab", a, this.NoTache);
                            ((InstructionUpdate)inst).Erreur = false;
                            ((InstructionUpdate)inst).DNRAM = true;
                        }

                        o.Instructions.Add(inst);
                        // The single instruction goes through the normal operation processing on
                        // the caller's context.
                        o.TraitementOperation(ctx);

                    }
                    catch (Exception e)
                    {
                        // A failure to save is added to the outcome and logged, so the report mail
                        // below still goes out and mentions it.
                        OutArgs.IsError = true;
                        OutArgs.Message = LoadPack.Translate("Erreur à la sauvegarde de la prochaine éxécution de la tâche !") + "\n\n" + e.ToString();

                        ctx.Logs.Error(e, "Erreur à la sauvegarde de la prochaine éxécution de la tâche !");

                    }
                }

                // on surcharge si il faut la génération d'un journal moderne enregistré sur le server central
                if (ModernLog && Journal != null)
                    OutArgs.IsError = OutArgs.IsError || Journal.HasErrors || Journal.HasWarning;

                // A report needs a recipient, and then either the flag must be clear or the run
                // must have failed. With the default flags only failed runs are reported.
                if (this.SendReportTo != null && this.SendReportTo != "")
                {
                    if ((Flags & CronTabOptions.SendOnlyWhenError) == 0 || OutArgs.IsError)
                    {
                        StringBuilder ResultMsgB = new StringBuilder();

                        ResultMsgB.AppendLine("<p class=\"salutations\">");
                        ResultMsgB.AppendLine(LoadPack.Translate("Bonjour,"));
                        ResultMsgB.AppendLine("</p>");
                        ResultMsgB.AppendLine("<p>");
                        ResultMsgB.AppendLine(LoadPack.Translate("Vous recevez ce message pour vous prévenir que conformément à votre demande,"));
                        ResultMsgB.AppendLine(LoadPack.StringFormat("la tâche «{0}» a été exécutée sur {1}. ", Libelle, ServiceName));
                        ResultMsgB.AppendLine("</p>");

                        // Line breaks in the outcome message become <br/> tags so the text keeps
                        // its lines in the HTML body.
                        if (OutArgs.Message != "")
                        {
                            ResultMsgB.AppendLine("<p>");
                            if (OutArgs.IsError)
                                ResultMsgB.AppendLine(LoadPack.Translate("La tâche a renvoyé les erreurs suivantes :"));
                            else
                                ResultMsgB.AppendLine(LoadPack.Translate("La tâche a renvoyé les informations suivantes :"));
                            ResultMsgB.AppendLine("</p>");
                            ResultMsgB.AppendLine("<code>");
                            ResultMsgB.AppendLine(OutArgs.Message.Replace("\n", "<br/>"));
                            ResultMsgB.AppendLine("</code>");
                        }
                        else
                        {
                            ResultMsgB.AppendLine("<p>");
                            ResultMsgB.AppendLine(LoadPack.Translate("La tâche n'a pas renvoyé d'information, ce qui signifie le plus souvent qu'elle s'est terminée sans erreur."));
                            ResultMsgB.AppendLine("</p>");
                        }

                        // The download link is added when the journal has more entries than
                        // LogSendTrigger or holds errors.
                        if (ModernLog && Journal != null && (Journal.NbEntries > LogSendTrigger || Journal.HasErrors))
                        {
                            ResultMsgB.AppendLine("<p>");
                            ResultMsgB.Append(LoadPack.Translate("Un journal d'activité est disponible pour cette tâche, "));
                            ResultMsgB.AppendLine(TemplateObjet.API.SUlogInfo.GetLien(Journal));
                            ResultMsgB.AppendLine("</p>");
                        }

                        ResultMsgB.AppendLine();
                        // The schedule and duration notes are added only for a real next date; a
                        // task with the sentinel gets neither.
                        DateTime next = GetNextExecution(DateTime.Now);
                        if (next.Year > 2000)
                        {
                            ResultMsgB.AppendLine("<p class=\"notes\">");
                            ResultMsgB.AppendLine(LoadPack.StringFormat("Pour information, cette tâche a été planifiée pour s'exécuter de nouveau le {0} à {1}, heure locale du service.", next.ToLongDateString(), next.ToShortTimeString()));
                            ResultMsgB.AppendLine("</p>");

                            TimeSpan depuis = DateFin - DateDeb;

                            ResultMsgB.AppendLine("<p class=\"notes\">");
                            ResultMsgB.AppendLine(LoadPack.StringFormat("La tâche a été effectuée en {0}.", LoadPack.FormatDuration(depuis)));
                            ResultMsgB.AppendLine("</p>");
                        }

                        ResultMsgB.AppendLine();
                        ResultMsgB.AppendLine("<div class=\"sign\"><p class=\"name\">");
                        ResultMsgB.AppendLine(LoadPack.Translate("Le planificateur de tâches."));
                        ResultMsgB.AppendLine("</p>");


                        norroZo.IMail.UMessage Mess = new norroZo.IMail.UMessage();
                        Mess.AddRecipients(this.SendReportTo);
                        Mess.BigBody = ResultMsgB.ToString();
                        Mess.Subject = LoadPack.StringFormat("Tâche «{0}» finie !", Libelle);

                        // The short text states success or failure, and adds the next date when
                        // there is one.
                        if (OutArgs.IsError)
                            Mess.SmallBody = string.Format("Bjr, la tâche automatisée '{0}' ne s'est pas exécutée correctement et a renvoyé des erreurs !", Libelle);
                        else
                            Mess.SmallBody = string.Format("Bjr, la tâche automatisée '{0}' s'est correctemente exécutée, sans erreur.", Libelle);

                        if (next.Year > 2000)
                        {
                            Mess.SmallBody += " ";
                            Mess.SmallBody += string.Format("La prochaine éxécution sera le {0} à {1}.", next.ToShortDateString(), next.ToShortTimeString());
                        }

                        // Attachments that the plugin placed in OutArgs are added to the report.
                        if (OutArgs.Attachments != null)
                            foreach (UMessageAttachment a in OutArgs.Attachments)
                                Mess.AddAttachment(a, "", default(UMessageAttachmentZipMethod), null);

                        // The report is sent through the caller's context, since ctx was reset to
                        // originalCtx above.
                        Mess.Send(ctx, "Tâches automatisées");
                    }
                }
            }
            finally
            {
                // Runs even if reporting throws. The reference is the current minute plus one, and
                // GetNextExecution adds one more, so after a run at 06:00:20 the earliest
                // candidate is 06:02.
                DateTime now = DateTime.Now;
                NextExecution = GetNextExecution(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1));
            }

            // The caller gets the outcome text: an exception dump, a save error, the plugin's
            // message, or an empty string.
            return OutArgs.Message;
        }
        #endregion

        /// <summary>
        /// lecture de la date de référence de synchro des accès/prestataires
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="Cle"></param>
        /// <param name="SyncroAll"></param>
        public static DateTime GetDateRef(ContexteMetier ContexteMetier, String Cle, bool SyncroAll)
        {
            // The key is escaped and the value is read from internaldatas.
            String s = (String)ContexteMetier.SQLReader(string.Format("SELECT data_value FROM internaldatas WHERE data_name = '{0}'", EscapeSQL(Cle)));

            if (s == null)
            {
                // A missing key is created with the default value through the replicator, and the
                // 1900 floor is returned, so a first sync covers everything.
                ContexteMetier.SendToReplicateur(new InstSQL(
                    String.Format("INSERT INTO internaldatas (data_name, data_value) VALUES('{0}', '{1}')",
                            EscapeSQL(Cle), "1900-01-01"
                    )
                ));

                return new DateTime(1900, 1, 1);
            }
            else
            {
                // SyncroAll forces a full sync by returning the floor, even when a date is stored.
                if (SyncroAll)
                    return new DateTime(1900, 1, 1);
                else
                {
                    try
                    {
                        // A value that cannot be parsed also falls back to the 1900 floor instead
                        // of failing.
                        return Convert.ToDateTime(s);
                    }
                    catch { return new DateTime(1900, 1, 1); }
                }
            }
        }

        public static void InserDateRef(ContexteMetier ContexteMetier, String Cle, DateTime? date)
        {
            // Only an UPDATE is sent, so the key must already exist; GetDateRef creates it on
            // first read. A null date stores the same default string that GetDateRef inserts.
            ContexteMetier.SendToReplicateur(new InstSQL(
                String.Format("UPDATE internaldatas SET data_value = '{1}' WHERE data_name = '{0}'",
                        EscapeSQL(Cle), date.HasValue ? StringSQL.FormatSQLDateTime(date.Value) : "1900-01-01"
                )
            ));
        }

        /// <summary>
        /// protection d'une valeur texte insérée dans une requête SQL
        /// </summary>
        private static string EscapeSQL(string value)
        {
            // Null becomes an empty string, and each single quote is doubled, so "l'accès" is sent
            // as "l''accès" inside the quoted SQL literal.
            return (value ?? "").Replace("'", "''");
        }

    }
}
