/*
 * Wraps a unit of work with a journal, a ProgressStats and a cancel flag. Execute can attach the
 * job to a parent, whose journal it takes and whose cancellation it sees through IsCanceled; it
 * then runs Travail or an overriding Run, and detaches from the parent afterwards, even on
 * exception. The cancelable helpers (monitor wait, sleep, stream copy) poll CancelCheck so that a
 * long wait ends with CancelException. UseLog swaps Logs for another journal until the returned
 * LogSwitch is disposed.
 */
using System;
using System.IO;
using System.Threading;
using logger;

namespace TemplateObjet
{
    // Traitement en cours : journal (Logs), avancement (Stats) et annulation, propagée aux sous-traitements enregistrés.
    public class ProgressTraitment : ICancelable
    {
        /// <summary>
        /// Volatile so that a Cancel made on another thread is seen by the thread polling
        /// CancelCheck.
        /// </summary>
        private volatile bool _Canceled;
        private ProgressTraitment _Parent;

        public readonly ProgressStats Stats = new ProgressStats();
        public ULog Logs { get; private set; }

        public ProgressTraitment()
            : this(ULog.AppLog)
        {
        }

        public ProgressTraitment(ULog logs)
        {
            // A null journal falls back to the application journal, so Logs starts out non-null.
            Logs = logs ?? ULog.AppLog;
        }

        // Travail lancé par Execute ; une classe dérivée (SQLDirectReader...) redéfinit Run ou Execute.
        public Action<ProgressTraitment> Travail;

        protected virtual void Run()
        {
            Travail?.Invoke(this);
        }

        // Exécute le travail comme sous-traitement de parent : son journal, et son annulation qui arrête aussi celui-ci.
        public virtual void Execute(ProgressTraitment parent = null)
        {
            // Registering before Run lets cancellation of the parent, or of any ancestor since
            // IsCanceled recurses, stop this job.
            if (parent != null)
            {
                parent.Register(this);
                Logs = parent.Logs;
            }
            try
            {
                // A job that is already cancelled, directly or through its parent, throws before
                // Run starts.
                CancelCheck();
                Run();
            }
            finally
            {
                parent?.Unregister(this);
            }
        }

        /// <summary>
        /// Walks up the chain of parents: cancelling an ancestor cancels every registered
        /// descendant, while Cancel on a child leaves the parent running.
        /// </summary>
        public bool IsCanceled => _Canceled || (_Parent != null && _Parent.IsCanceled);

        public void Cancel()
        {
            _Canceled = true;
        }

        public void CancelCheck()
        {
            if (IsCanceled)
                throw new CancelException();
        }

        public void Register(ProgressTraitment enfant)
        {
            enfant._Parent = this;
        }

        public void Unregister(ProgressTraitment enfant)
        {
            // The link is cleared only if it still points to this parent, so a child re-registered
            // elsewhere keeps its new parent.
            if (enfant._Parent == this)
                enfant._Parent = null;
        }

        // Monitor.Enter qui reste annulable pendant l'attente.
        public void CancelableEnterMonitor(object verrou)
        {
            // Waits in 100 ms slices and checks cancellation between slices, so a blocked wait
            // ends with CancelException once cancelled; on success the caller holds the monitor
            // and has to release it with Monitor.Exit.
            while (!Monitor.TryEnter(verrou, 100))
                CancelCheck();
        }

        public void CancelableSleep(int millisecondes)
        {
            // Sleeps in slices of at most 100 ms until the UTC deadline, checking cancellation
            // before each slice; 250 ms, for example, runs about three slices.
            for (DateTime fin = DateTime.UtcNow.AddMilliseconds(millisecondes); DateTime.UtcNow < fin; Thread.Sleep(Math.Min(100, millisecondes)))
                CancelCheck();
        }

        // Copie de flux annulable ; rend le nombre d'octets copiés.
        public long Copy(Stream source, Stream destination)
        {
            byte[] tampon = new byte[81920];
            long total = 0;
            int lu;
            while ((lu = source.Read(tampon, 0, tampon.Length)) > 0)
            {
                // Cancellation is checked after each read and before the write, so a cancelled
                // copy stops with at most one buffer read but not written.
                CancelCheck();
                destination.Write(tampon, 0, lu);
                total += lu;
            }
            return total;
        }

        // Bascule Logs sur un journal nommé pour la durée du LogSwitch (définitivement si permanent).
        public LogSwitch UseLog(string logName = null, bool? sendLog = null, bool changeCtx = false, bool changeProcess = false,
            bool permanent = false, string logTxt = null, params object[] args)
        {
            // Without a name, the new journal reuses the current journal's name; changeCtx gives
            // it a new context id instead of sharing the current one.
            ULog log = Logs.OpenLog(logName ?? Logs.Name, changeCtx);
            if (sendLog.HasValue)
                log.SendLog = sendLog.Value;
            LogSwitch s = new LogSwitch(this, log, permanent);
            // With changeProcess, the switch also owns a timed INFORMATION-level section that its
            // Dispose closes; otherwise logTxt, if given, is written once as an info line.
            if (changeProcess)
                s.Process = log.DoAndLog(logTxt ?? log.Name, args);
            else if (logTxt != null)
                log.Info(logTxt, args);
            return s;
        }

        public LogSwitch UseLog(ULog log, bool permanent = false)
        {
            return new LogSwitch(this, log, permanent);
        }

        /// <summary>
        /// On Dispose, restores the previous journal unless permanent, and only while Logs still
        /// holds the switched journal, so a later switch made in between is not overwritten.
        /// </summary>
        public class LogSwitch : IDisposable
        {
            private readonly ProgressTraitment _Traitment;
            private readonly ULog _Precedent;
            private readonly bool _Permanent;
            internal LogProcess Process;

            public readonly ULog Log;

            internal LogSwitch(ProgressTraitment traitment, ULog log, bool permanent)
            {
                _Traitment = traitment;
                // Captures the journal in effect before the switch, for Dispose to restore.
                _Precedent = traitment.Logs;
                _Permanent = permanent;
                Log = log;
                traitment.Logs = log;
            }

            public void Dispose()
            {
                Process?.Dispose();
                Process = null;
                if (!_Permanent && _Traitment.Logs == Log)
                    _Traitment.Logs = _Precedent;
            }
        }
    }
}
