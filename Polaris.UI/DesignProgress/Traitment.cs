/*
 * Runs a background job behind a progress dialog that only appears if the job lasts. BeginExecute
 * builds the dialog on the calling thread, then starts a background thread that runs the base
 * class's Execute and catches any exception. When the thread ends, it hands Termine back to the
 * dialog's thread. Termine closes the dialog, then calls the TraitmentComplete handlers with the
 * error and a ref flag, and logs and shows any error they leave unhandled. OnDo and OnEnd return
 * the instance, so a caller can chain OnDo(...).OnEnd(...).BeginExecute(owner), as SGBDM.Action
 * does.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using logger;
using TemplateObjet;

namespace DesignProgress
{
    // Travail de fond : TraitmentProc tourne sur un thread de travail, une fenêtre de progression s'affiche
    // passé QuietTime ms, puis TraitmentComplete est appelé sur le thread de l'interface.
    public class Traitment : ProgressTraitment
    {
        public delegate void TraitmentEventHandler(Traitment Source, ProgressStats Stats);
        /// <summary>
        /// ExceptionHandled starts false; a handler sets it to true to stop Termine from logging
        /// the error and showing a message box.
        /// </summary>
        public delegate void TraitmentCompleteEventHandler(Traitment Source, Exception Error, ref bool ExceptionHandled);

        public event TraitmentEventHandler TraitmentProc;
        public event TraitmentCompleteEventHandler TraitmentComplete;

        public string Title = "";
        /// <summary>
        /// Delay in milliseconds before the dialog shows; values below 1 are raised to 1 for the
        /// timer, so 0 shows it almost at once.
        /// </summary>
        public int QuietTime = 500;
        public object ContextData;
        public object ContextReturnData;
        public object[] Args;

        public Traitment OnDo(TraitmentEventHandler Handler)
        {
            TraitmentProc += Handler;
            return this;
        }

        public Traitment OnEnd(TraitmentCompleteEventHandler Handler)
        {
            TraitmentComplete += Handler;
            return this;
        }

        protected override void Run()
        {
            base.Run();
            // The handlers run after base.Run and receive this instance's Stats, whose progress
            // events drive the dialog.
            TraitmentProc?.Invoke(this, Stats);
        }

        public void BeginExecute(IWin32Window Owner)
        {
            BeginExecute(Owner, null);
        }

        public void BeginExecute(IWin32Window Owner, object[] Args)
        {
            this.Args = Args;
            // Must run on the UI thread, because the dialog's constructor creates its window
            // handle and a Forms timer there.
            FenetreProgression fenetre = new FenetreProgression(this, Owner);
            Thread travail = new Thread(() =>
            {
                Exception erreur = null;
                try
                {
                    Execute();
                }
                catch (Exception ex)
                {
                    // Stored rather than rethrown: an uncaught exception on this thread would end
                    // the process, so it is passed to Termine instead.
                    erreur = ex;
                }
                // BeginInvoke on the dialog runs Termine on the thread that built it; this works
                // before the dialog is shown because its constructor created the handle.
                fenetre.BeginInvoke(new Action(() => Termine(fenetre, erreur)));
            });
            // A background thread does not keep the process alive when the application exits.
            travail.IsBackground = true;
            travail.Name = "Traitment " + Title;
            travail.Start();
        }

        private void Termine(FenetreProgression Fenetre, Exception Erreur)
        {
            // The owner is read before Fermer disposes the form, so the error box can still be
            // parented to it.
            IWin32Window owner = Fenetre.Proprietaire;
            Fenetre.Fermer();
            bool traitee = false;
            try
            {
                TraitmentComplete?.Invoke(this, Erreur, ref traitee);
            }
            catch (Exception ex)
            {
                // An exception thrown by a completion handler replaces the job's error and counts
                // as not handled.
                Erreur = ex;
                traitee = false;
            }
            // Cancellation exceptions stay silent even when unhandled. For example, a job throws
            // an IOException and no handler sets the flag: the error is logged and shown under
            // Title, or under "Erreur" if Title is empty.
            if (Erreur != null && !traitee && !(Erreur is OperationCanceledException))
            {
                Logs.Error(Erreur, "{0}", Title);
                MessageBox.Show(owner, Erreur.Message, Title == "" ? "Erreur" : Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Fenêtre de progression : titre, étape en cours, barre d'avancement et annulation.
        private class FenetreProgression : Form
        {
            private readonly Traitment _Traitment;
            private readonly Label _Etape = new Label();
            private readonly ProgressBar _Barre = new ProgressBar();
            private readonly System.Windows.Forms.Timer _Attente = new System.Windows.Forms.Timer();
            public readonly IWin32Window Proprietaire;

            public FenetreProgression(Traitment Traitment, IWin32Window Owner)
            {
                _Traitment = Traitment;
                Proprietaire = Owner;
                Text = Traitment.Title == "" ? "Traitement en cours..." : Traitment.Title;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                ControlBox = false;
                ShowInTaskbar = false;
                StartPosition = Owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                ClientSize = new Size(400, 110);
                _Etape.SetBounds(10, 10, 380, 40);
                _Barre.SetBounds(10, 50, 380, 18);
                Button annuler = new Button { Text = "Annuler" };
                annuler.SetBounds(315, 78, 75, 23);
                // The button is disabled after the first click, so Cancel is requested only once.
                annuler.Click += delegate { annuler.Enabled = false; _Traitment.Cancel(); };
                Controls.AddRange(new Control[] { _Etape, _Barre, annuler });
                // Forces the handle now, so that BeginInvoke from the worker and from Progression
                // works before the form is ever shown; without a handle, BeginInvoke would throw.
                CreateHandle();
                Traitment.Stats.ChangeGeneralProgression += Progression;
                _Attente.Interval = Math.Max(1, Traitment.QuietTime);
                // One-shot tick: the timer stops, the controls take the current stats, and the
                // form is shown modeless, owned by Owner only if Owner is a Form that is not yet
                // disposed.
                _Attente.Tick += delegate
                {
                    _Attente.Stop();
                    Affiche();
                    if (Owner is Form && !((Form)Owner).IsDisposed)
                        Show(Owner);
                    else
                        Show();
                };
                _Attente.Start();
            }

            private void Affiche()
            {
                ProgressStats s = _Traitment.Stats;
                // The step is read only if its index is in range; with NbSteps 3 and
                // CurrentStepIndex 3, the label and bar style keep their previous values.
                if (s.NbSteps > 0 && s.CurrentStepIndex < s.NbSteps)
                {
                    ProgressStep e = s[s.CurrentStepIndex];
                    _Etape.Text = e.Title + Environment.NewLine + e.Description;
                    _Barre.Style = e.Indetermine ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                }
                // Clamped because ProgressBar rejects values outside 0..100; 130 becomes 100, and
                // -5 becomes 0.
                _Barre.Value = Math.Max(0, Math.Min(100, s.GeneralProgression));
            }

            private void Progression(ProgressStats Stats, int Pourcentage)
            {
                // The event can fire on any thread; Affiche is posted to the UI thread, and events
                // that arrive after disposal are ignored.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(Affiche));
            }

            public void Fermer()
            {
                // The timer stops first, so a job that ends before QuietTime never shows the
                // dialog; unsubscribing keeps Stats from holding onto the disposed form.
                _Attente.Stop();
                _Traitment.Stats.ChangeGeneralProgression -= Progression;
                Close();
                Dispose();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _Attente.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
