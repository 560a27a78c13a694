/*
 * Stores journal lines as tab-separated text files, one for each UTC day and NUR under Folder, and
 * reads them back. Write builds a seven-field line (UTC time, level number, NUR, context id,
 * journal id, journal name, escaped text), appends it under a lock and echoes it to the console;
 * audit-level lines are also copied to a yearly audit folder when one is set. OnLogFilesDo walks
 * the day files of a date range, parses each line and passes the matching ones to a callback, in
 * file order or sorted by date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace logger
{
    // Une ligne lue dans les fichiers de journal.
    public class ULogEntry
    {
        public DateTime Date;
        public LogLevel Level;
        /// <summary>
        /// Copied from the writing system's NUR, which also names the file.
        /// </summary>
        public int NUR;
        public string CtxId;
        public string LogId;
        public string LogName;
        public string LineBody;
    }

    /// <summary>
    /// Wrapper handed to the OnLogFilesDo callback.
    /// </summary>
    public class ULogLine
    {
        public ULogEntry Entry;
    }

    // Stockage des journaux : un fichier par jour (UTC) et par NUR dans Folder, une ligne par entrée, copie sur la console.
    public class ULogSystem
    {
        /// <summary>
        /// Default store under the user's application data folder, with NUR 0.
        /// </summary>
        public static readonly ULogSystem Default = new ULogSystem(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Polaris", "logs"));

        private readonly object _Sync = new object();

        public string Folder;
        public string AuditFolder;  // journaux NF525 : <AuditFolder>/<yyyy>/audit-nf525-yyyyMMdd-NUR<n>.log (lus par l'archive fiscale),
                                    // un fichier par jour pour tous les journaux du programme (chaque ligne porte le nom du sien) : un seul nom par jour dans l'archive
        public int NUR;
        public bool Console = true;
        public bool DebugMode;

        public ULogSystem(string folder, int nur = 0)
        {
            Folder = folder;
            NUR = nur;
        }

        internal string FileName(DateTime jourUtc, int nur)
        {
            // Day and NUR alone form the name, so each writer has one file per day, and readers
            // find files from those two values.
            return Path.Combine(Folder, string.Format("{0:yyyyMMdd}-{1}.log", jourUtc, nur));
        }

        internal void Write(ULog log, LogLevel level, int indent, string body)
        {
            DateTime now = DateTime.UtcNow;
            // Two spaces per depth level; negative depths count as zero.
            string texte = new string(' ', 2 * Math.Max(indent, 0)) + body;
            string ligne = string.Join("\t", now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                ((int)level).ToString(), NUR.ToString(), log.CtxId, log.CtxLogId, log.Name,
                texte.Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n").Replace("\t", "\\t"));
            // The lock belongs to this system instance, so writers in this process do not
            // interleave lines in a file.
            lock (_Sync)
            {
                try
                {
                    // The folder is created on every write, so a deleted folder is recreated.
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(FileName(now, NUR), ligne + "\n", Encoding.UTF8);
                    // Only Audit lines are copied, and only while AuditFolder is set; the copy has
                    // the same text as the main file.
                    if (level == LogLevel.Audit && AuditFolder != null)
                        File.AppendAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(AuditFolder, now.Year.ToString())).FullName,
                            string.Format("audit-nf525-{0:yyyyMMdd}-NUR{1}.log", now, NUR)), ligne + "\n", Encoding.UTF8);
                }
                catch (Exception e)
                {
                    // File errors go to stderr and do not reach the caller; the console echo below
                    // still runs.
                    System.Console.Error.WriteLine("Journal {0} inaccessible : {1}", Folder, e.Message);
                }
                // The console line uses local time and the level's description, without escaping.
                if (Console)
                    System.Console.WriteLine("{0:HH:mm:ss} [{1}] {2}: {3}", now.ToLocalTime(), TemplateObjet.EnumDescription.ReturnDescription(level), log.Name, texte);
            }
        }

        private static ULogEntry Parse(string ligne)
        {
            string[] c = ligne.Split('\t');
            // A line without exactly seven tab-separated fields, or with an unreadable timestamp,
            // gives null and is skipped by the reader.
            if (c.Length != 7)
                return null;
            DateTime date;
            if (!DateTime.TryParseExact(c[0], "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                return null;
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < c[6].Length; i++)
            {
                char ch = c[6][i];
                // Reverses Write's escapes: backslash-n gives a newline, backslash-t a tab, a
                // doubled backslash one backslash, and any other escaped character is kept; a
                // trailing lone backslash stays as is.
                if (ch == '\\' && i + 1 < c[6].Length)
                {
                    ch = c[6][++i];
                    ch = ch == 'n' ? '\n' : ch == 't' ? '\t' : ch;
                }
                body.Append(ch);
            }
            return new ULogEntry
            {
                Date = date,
                Level = (LogLevel)int.Parse(c[1]),
                NUR = int.Parse(c[2]),
                CtxId = c[3],
                LogId = c[4],
                LogName = c[5],
                LineBody = body.ToString()
            };
        }

        // Passe à action les lignes écrites entre from et to (UTC) par les NUR donnés, filtrées sur le journal et/ou le contexte.
        public void OnLogFilesDo(ICancelable traitment, DateTime from, DateTime to, Action<ULogLine> action, int[] nurs,
            string logId = null, string ctxId = null, bool triParDate = false)
        {
            // Bounds are converted to UTC to match the stored times; a DateTime of Unspecified
            // kind is treated as local.
            from = from.ToUniversalTime();
            to = to.ToUniversalTime();
            List<ULogEntry> lues = new List<ULogEntry>();
            // With no NUR list, only this system's own NUR is read.
            foreach (int nur in nurs ?? new[] { NUR })
                for (DateTime jour = from.Date; jour <= to.Date; jour = jour.AddDays(1))
                {
                    // Cancellation is checked once per day file.
                    traitment?.CancelCheck();
                    string fichier = FileName(jour, nur);
                    if (!File.Exists(fichier))
                        continue;
                    // FileShare.ReadWrite lets the file be read while Write appends to it.
                    using (StreamReader sr = new StreamReader(new FileStream(fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                    {
                        string ligne;
                        while ((ligne = sr.ReadLine()) != null)
                        {
                            ULogEntry e = Parse(ligne);
                            // Both bounds are inclusive; lines that fail to parse are dropped
                            // along with those of other journals or contexts.
                            if (e == null || e.Date < from || e.Date > to
                                || (logId != null && e.LogId != logId) || (ctxId != null && e.CtxId != ctxId))
                                continue;
                            // With sorting, every match is held in memory until all files are
                            // read; otherwise each match goes to the callback as soon as it is
                            // read, grouped by NUR, then by day.
                            if (triParDate)
                                lues.Add(e);
                            else
                                action(new ULogLine { Entry = e });
                        }
                    }
                }
            // OrderBy is stable, so entries with equal times keep their file order.
            foreach (ULogEntry e in lues.OrderBy(l => l.Date))
                action(new ULogLine { Entry = e });
        }
    }
}
