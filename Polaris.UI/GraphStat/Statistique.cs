using System.Windows.Forms;
using VReport.Graphs;

namespace GraphStat
{
    // Écran de statistique : un graphique (Stat) rempli entre BeginGraph et EndGraph.
    public class Statistique : ZalvarenControl.VUserControl
    {
        public readonly Graphique Stat = new Graphique { Dock = DockStyle.Fill };

        public Statistique()
        {
            Controls.Add(Stat);
        }

        public void BeginGraph()
        {
            Stat.BeginUpdate();
        }

        public void EndGraph()
        {
            Stat.EndUpdate();
        }
    }
}
