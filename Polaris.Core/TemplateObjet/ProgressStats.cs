/*
 * Tracks a job's progress as a list of steps plus a count of items done out of items to do in the
 * current step, and turns both into one percentage. ChangeToStep sets the step and its item count
 * and resets the count done; each set of CurrentNbMade then recomputes the percentage and raises
 * ChangeGeneralProgression only when the whole-number value changes. ClearSteps resets everything
 * without raising the event.
 */
using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    // Étape d'un traitement affichée à l'utilisateur.
    public class ProgressStep
    {
        public string Title;
        public string Description;
        public bool Indetermine;

        public ProgressStep(string title, string description, bool indetermine)
        {
            Title = title;
            Description = description;
            Indetermine = indetermine;
        }
    }

    // Avancement d'un traitement : étapes, nombre d'éléments faits sur le nombre à faire, pourcentage général.
    public class ProgressStats
    {
        public delegate void ChangeGeneralProgressionEventHandler(ProgressStats stats, int pourcentage);

        public event ChangeGeneralProgressionEventHandler ChangeGeneralProgression;

        private readonly List<ProgressStep> _Steps = new List<ProgressStep>();
        private long _CurrentNbMade;
        /// <summary>
        /// -1 is never a computed percentage, so the first notification after creation or
        /// ClearSteps always fires.
        /// </summary>
        private int _Pourcentage = -1;

        public int CurrentStepIndex { get; private set; }
        public long NbToDo { get; private set; }
        public int NbSteps => _Steps.Count;
        public ProgressStep this[int index] => _Steps[index];

        public long CurrentNbMade
        {
            get { return _CurrentNbMade; }
            set
            {
                _CurrentNbMade = value;
                Notifier();
            }
        }

        public int GeneralProgression
        {
            get
            {
                double etape = NbToDo > 0 ? Math.Min(1.0, (double)_CurrentNbMade / NbToDo) : 0;
                // Each step weighs 100/NbSteps percent: with 4 steps, step index 2 and 50 of 200
                // items done, (2 + 0.25) * 100 / 4 = 56. Without steps, the current step's
                // fraction alone is the percentage; an index past the last step counts as all
                // steps done, and Notifier caps the result at 100.
                return NbSteps == 0 ? (int)(etape * 100) : (int)((Math.Min(CurrentStepIndex, NbSteps) + etape) * 100 / NbSteps);
            }
        }

        private void Notifier()
        {
            int p = Math.Min(100, GeneralProgression);
            if (p != _Pourcentage)
            {
                _Pourcentage = p;
                ChangeGeneralProgression?.Invoke(this, p);
            }
        }

        public void AddStep(ProgressStep step)
        {
            _Steps.Add(step);
        }

        public void ClearSteps()
        {
            _Steps.Clear();
            CurrentStepIndex = 0;
            NbToDo = 0;
            _CurrentNbMade = 0;
            _Pourcentage = -1;
        }

        // Passe à l'étape index, qui aura nbToDo éléments à faire.
        public void ChangeToStep(int index, long nbToDo)
        {
            CurrentStepIndex = index;
            NbToDo = nbToDo;
            _CurrentNbMade = 0;
            Notifier();
        }
    }
}
