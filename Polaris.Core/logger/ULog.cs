/*
 * Writes dated, levelled lines to the files of a ULogSystem, under a name and a context id that
 * groups related journals. Log formats the message, indents it to this journal's innermost open
 * LogProcess and passes it to Write, which drops Debug lines unless debug mode is on and counts
 * entries, errors and warnings. Do and DoAndLog open timed sections, and DoStep marks a step in
 * the current one. OpenLog derives sibling journals that share the system and, by default, the
 * context.
 */
using System;
using System.Text;

namespace logger
{
    // Journal : écrit des lignes datées et nivelées dans les fichiers de son ULogSystem et sur la console.
    public class ULog
    {
        /// <summary>
        /// Shared application journal on the default system; ProgressTraitment falls back to it.
        /// </summary>
        public static readonly ULog AppLog = new ULog("App");

        public readonly ULogSystem LogSystem;
        public readonly string Name;
        /// <summary>
        /// Unique to each instance, it identifies this journal's lines; CtxId starts equal to it
        /// and is replaced by the parent's when OpenLog keeps the context.
        /// </summary>
        public readonly string CtxLogId = Guid.NewGuid().ToString("N");
        public string CtxId;
        public bool DebugMode;
        public bool SendLog;
        public readonly NF525Audit NF525;

        public int NbEntries { get; private set; }
        public bool HasErrors { get; private set; }
        public bool HasWarning { get; private set; }

        public ULog(string name, ULogSystem logSystem = null)
        {
            Name = name;
            LogSystem = logSystem ?? ULogSystem.Default;
            CtxId = CtxLogId;
            NF525 = new NF525Audit(this);
        }

        // Journal nommé dans le même système, dans le même contexte sauf si nouveauContexte.
        public ULog OpenLog(string name, bool nouveauContexte = false)
        {
            // The derived journal inherits this journal's debug mode but has its own counters and
            // CtxLogId.
            ULog log = new ULog(name, LogSystem) { DebugMode = DebugMode };
            if (!nouveauContexte)
                log.CtxId = CtxId;
            return log;
        }

        // Journal nommé : le journal courant s'il porte déjà ce nom et onlyIfNotExist, sinon un nouveau
        // qui, si forcerInScopeOnly, ne rassemble que les entrées de sa portée (nouveau contexte).
        public ULog OpenLog(string name, bool onlyIfNotExist, bool forcerInScopeOnly)
        {
            // The name comparison is case-sensitive.
            if (onlyIfNotExist && Name == name)
                return this;
            return OpenLog(name, forcerInScopeOnly);
        }

        // Remet ce journal comme journal du traitement (après un sous-traitement qui en a changé).
        public void AttachTraitment(TemplateObjet.ProgressTraitment traitment)
        {
            // A permanent switch: the returned LogSwitch is discarded and this journal stays on
            // the job.
            traitment.UseLog(this, true);
        }

        internal void Write(LogLevel level, int indent, string body)
        {
            // Debug lines are kept when either this journal or its system is in debug mode;
            // dropped lines are not counted.
            if (level == LogLevel.Debug && !DebugMode && !LogSystem.DebugMode)
                return;
            NbEntries++;
            if (level == LogLevel.Error)
                HasErrors = true;
            else if (level == LogLevel.Warn)
                HasWarning = true;
            LogSystem.Write(this, level, indent, body);
        }

        private static string Format(string fmt, object[] args)
        {
            // Without arguments, the text skips string.Format, so literal braces in it are kept.
            if (args == null || args.Length == 0)
                return fmt;
            try
            {
                return string.Format(fmt, args);
            }
            catch (FormatException)
            {
                // A malformed format such as "{x}" is still logged, with the arguments appended
                // after a space.
                return fmt + " " + string.Join(" ", args);
            }
        }

        private int Indent
        {
            get
            {
                LogProcess p = LogProcess.Courant(this);
                return p == null ? 0 : p.Profondeur;
            }
        }

        public void Log(LogLevel level, string fmt, params object[] args)
        {
            Write(level, Indent, Format(fmt, args));
        }

        public void Debug(string fmt, params object[] args) { Log(LogLevel.Debug, fmt, args); }
        public void Info(string fmt, params object[] args) { Log(LogLevel.INFORMATION, fmt, args); }
        public void Warning(string fmt, params object[] args) { Log(LogLevel.Warn, fmt, args); }
        public void Warning(Exception e) { Log(LogLevel.Warn, FormatException(e, null)); }
        public void Warning(Exception e, string fmt, params object[] args) { Log(LogLevel.Warn, FormatException(e, fmt, args)); }
        public void Error(string fmt, params object[] args) { Log(LogLevel.Error, fmt, args); }
        public void Error(Exception e) { Error(e, null); }

        public void Error(Exception e, string fmt, params object[] args)
        {
            // The exception's full ToString, stack trace included, follows the summary on a new
            // line.
            Log(LogLevel.Error, FormatException(e, fmt, args) + "\n" + e);
        }

        // Texte d'une erreur : message de l'appelant, étape en cours, puis les messages de la chaîne d'exceptions.
        public string FormatException(Exception e, string fmt, params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            if (fmt != null)
                sb.Append(Format(fmt, args)).Append(" : ");
            LogProcess p = LogProcess.Courant(this);
            if (p != null)
                sb.AppendFormat("[{0}{1}] ", p.Titre, p.Etape == null ? "" : " / " + p.Etape);
            // A wrapper around an IOException gives "msg : [Import / lecture]
            // InvalidOperationException: a <- IOException: b"; the separator is set only after the
            // first exception.
            for (string sep = ""; e != null; e = e.InnerException, sep = " <- ")
                sb.Append(sep).Append(e.GetType().Name).Append(": ").Append(e.Message);
            return sb.ToString();
        }

        public LogProcess Do(string fmt, params object[] args)
        {
            // Debug-level section: its start and end lines appear only in debug mode, like its
            // step lines.
            return new LogProcess(this, LogLevel.Debug, Format(fmt, args));
        }

        public LogProcess DoAndLog(string fmt, params object[] args)
        {
            // Same as Do, but the start and end lines are written at INFORMATION level.
            return new LogProcess(this, LogLevel.INFORMATION, Format(fmt, args));
        }

        public void DoStep(string fmt, params object[] args)
        {
            LogProcess p = LogProcess.Courant(this);
            // With no open section on this journal, the step is written as an ordinary Debug line.
            if (p != null)
                p.Step(Format(fmt, args));
            else
                Debug(fmt, args);
        }
    }
}
