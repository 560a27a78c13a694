/*
 * Times a titled section of a journal: it writes a start line on creation and an end line with the
 * elapsed milliseconds on Dispose. Open sections form a per-thread stack through the thread-static
 * current pointer, which sets each line's indentation depth and lets ULog find the innermost open
 * section of a given journal. Step closes the current sub-step with its duration before logging
 * the next one.
 */
using System;
using System.Diagnostics;

namespace logger
{
    // Étape chronométrée d'un journal (ULog.Do) : trace son début, ses sous-étapes et sa fin avec la durée.
    public class LogProcess : IDisposable
    {
        [ThreadStatic]
        private static LogProcess _Courant;

        private readonly ULog _Log;
        private readonly LogLevel _Level;
        private readonly LogProcess _Parent;
        private readonly Stopwatch _Chrono = Stopwatch.StartNew();
        private long _DebutEtape;
        private bool _Fini;

        public readonly string Titre;
        public string Etape { get; private set; }

        internal LogProcess(ULog log, LogLevel level, string titre)
        {
            _Log = log;
            _Level = level;
            Titre = titre;
            // Pushes this section onto the current thread's stack of open sections.
            _Parent = _Courant;
            _Courant = this;
            _Log.Write(level, Profondeur - 1, "début : " + titre);
        }

        /// <summary>
        /// Depth counts every open ancestor on the thread, including those of other journals; start
        /// and end lines sit at Profondeur-1, step lines one level deeper.
        /// </summary>
        internal int Profondeur => _Parent == null ? 1 : _Parent.Profondeur + 1;

        internal static LogProcess Courant(ULog log)
        {
            LogProcess p = _Courant;
            // Skips sections opened on other journals, so each journal finds only its own
            // innermost section.
            while (p != null && p._Log != log)
                p = p._Parent;
            return p;
        }

        internal void Step(string etape)
        {
            long t = _Chrono.ElapsedMilliseconds;
            // Step "B" called at 120 ms after step "A" began at 40 ms writes "fin de «A» (80 ms)"
            // before announcing B.
            if (Etape != null)
                _Log.Write(LogLevel.Debug, Profondeur, string.Format("{0} : fin de «{1}» ({2} ms)", Titre, Etape, t - _DebutEtape));
            Etape = etape;
            _DebutEtape = t;
            _Log.Write(LogLevel.Debug, Profondeur, Titre + " : " + etape);
        }

        public TimeSpan Duree => _Chrono.Elapsed;

        public void Dispose()
        {
            // A second Dispose does nothing, so the end line is written only once.
            if (_Fini)
                return;
            _Fini = true;
            _Chrono.Stop();
            // Pops only when this is still the innermost section on the thread; out-of-order
            // disposal leaves the pointer unchanged.
            if (_Courant == this)
                _Courant = _Parent;
            _Log.Write(_Level, Profondeur - 1, string.Format("fin : {0} ({1} ms)", Titre, _Chrono.ElapsedMilliseconds));
        }
    }
}
