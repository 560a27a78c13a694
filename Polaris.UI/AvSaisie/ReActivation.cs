/*
 * Every 30 seconds, reads the row count and the sum of Champ in Table as one text. When that text
 * differs from the previous reading, it reloads the bound Browse list. The timer starts in the
 * constructor and is disposed with the component.
 */
using System.ComponentModel;

namespace AvSaisie
{
    // Relit la liste (Liste) quand la colonne Champ de la table Table change (nombre de lignes et somme relus toutes les 30 s).
    public class ReActivation : Component
    {
        private readonly System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer { Interval = 30000 };
        /// <summary>
        /// Last reading; it stays null until the first reading, which is only recorded and causes
        /// no reload.
        /// </summary>
        private string _Etat;

        public string Table { get; set; } = "";
        public string Champ { get; set; } = "";
        public Browse.Browse Liste { get; set; }

        public ReActivation()
        {
            _Timer.Tick += delegate { Verifie(); };
            _Timer.Start();
        }

        public ReActivation(IContainer Container) : this()
        {
            // Joining a container lets its owner dispose the component, and so the timer, along
            // with its other components.
            Container.Add(this);
        }

        private void Verifie()
        {
            // Nothing is read while no usable list is bound, no table is named, or in design mode.
            if (Liste == null || Liste.IsDisposed || !Liste.IsHandleCreated || Table == "" || Parametre.Params.DesignMode)
                return;
            string etat = null;
            new RepGestionSQL.SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT COUNT(*) || '-' || COALESCE(SUM(" + Champ + "), 0) FROM " + Table)
                .OnData((r, res) => { if (res.DataReader.Read()) etat = res.DataReader.GetString(0); }).Execute();
            // Example: "12-340" followed by "13-355" after an insert calls GeneListe, while the
            // same text leaves the list alone.
            if (_Etat != null && etat != _Etat)
                Liste.GeneListe();
            _Etat = etat;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
