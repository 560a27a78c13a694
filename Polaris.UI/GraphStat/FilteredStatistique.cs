using System.Windows.Forms;
using Filters;
using Listes.Extraction;

namespace GraphStat
{
    // Statistique filtrée : un panneau de filtre au-dessus du graphique ; Compute (bouton "Calculer") applique
    // la saisie du panneau au filtre, puis la classe dérivée recalcule ses séries avec frontEndFilterComponent1.
    public class FilteredStatistique : Statistique
    {
        protected FrontEndFilterComponent frontEndFilterComponent1 = new FrontEndFilterComponent();
        private readonly PanneauFiltre _Panneau;

        public FilteredStatistique()
        {
            _Panneau = new PanneauFiltre(frontEndFilterComponent1) { Dock = DockStyle.Top };
            _Panneau.Calculer += delegate { Compute(); };
            Controls.Add(_Panneau);
        }

        public virtual void Compute()
        {
            _Panneau.Appliquer();
        }
    }
}
