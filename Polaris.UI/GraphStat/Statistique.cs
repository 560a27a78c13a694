/*
 * User control with a graph filling its area and a centred title above it. BeginGraph and EndGraph
 * call the graph's BeginUpdate and EndUpdate, so callers fill the series between them and should
 * always pair the two calls.
 */
using System.Windows.Forms;
using VReport.Graphs;

namespace GraphStat
{
    // Écran de statistique : un graphique (Stat) rempli entre BeginGraph et EndGraph.
    public class Statistique : ZalvarenControl.VUserControl
    {
        public readonly Graphique Stat = new Graphique { Dock = DockStyle.Fill };

        private readonly Label _Titre = new Label { Dock = DockStyle.Top, Height = 18, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public Statistique()
        {
            Controls.Add(Stat);
            Controls.Add(_Titre);
        }

        // Titre affiché au-dessus du graphique.
        public string BrowseText
        {
            get { return _Titre.Text; }
            set { _Titre.Text = value; }
        }

        /// <summary>
        /// Each call needs a matching EndGraph once the series are filled.
        /// </summary>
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
