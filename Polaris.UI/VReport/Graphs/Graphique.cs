/*
 * Callers fill the chart between BeginUpdate and EndUpdate, and EndUpdate's invalidation leads to
 * OnPaint, which rebuilds everything from the visible series on every paint. OnPaint derives
 * shared columns from the distinct point labels. Then, axis by axis, it rounds a scale with
 * Echelon and draws that axis's ticks, gridlines and series. The legend and the plot colour a
 * series by the same index among visible series, so the two always match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using VReport.Graphs.TypeDonnees;

namespace VReport.Graphs
{
    // Graphique dessiné en GDI+ : séries en courbes ou en barres, une échelle par axe (nom donné à Add),
    // la première à gauche, la deuxième à droite ; les abscisses sont les libellés des points dans l'ordre d'ajout.
    public class Graphique : Control
    {
        private static readonly Color[] _Couleurs = { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.Firebrick, Color.MediumPurple, Color.Goldenrod };
        private readonly List<KeyValuePair<string, Serie>> _Series = new List<KeyValuePair<string, Serie>>();
        /// <summary>
        /// Nesting depth of BeginUpdate calls; painting is skipped while it is above zero.
        /// </summary>
        private int _Remplissage;

        public Graphique()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public IList<KeyValuePair<string, Serie>> Series
        {
            get { return _Series.AsReadOnly(); }
        }

        public void Clear()
        {
            // Neither Clear nor Add repaints; the chart is redrawn when EndUpdate brings the
            // counter back to zero.
            _Series.Clear();
        }

        public void Add(string Axe, Serie Serie)
        {
            _Series.Add(new KeyValuePair<string, Serie>(Axe, Serie));
        }

        // Pendant le remplissage le graphique ne se redessine pas.
        public void BeginUpdate()
        {
            _Remplissage++;
        }

        public void EndUpdate()
        {
            if (_Remplissage > 0)
                _Remplissage--;
            if (_Remplissage == 0)
                Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<KeyValuePair<string, Serie>> series = _Series.Where(s => s.Value.Visible).ToList();
            // Labels in order of first appearance across all visible series; e.g. series A with
            // Jan, Feb and series B with Feb, Mar give three columns: Jan, Feb, Mar.
            List<string> libelles = series.SelectMany(s => s.Value.Donnees).Select(d => d.Libelle).Distinct().ToList();
            List<string> axes = series.Select(s => s.Key).Distinct().ToList();
            int haut = Math.Min(48, Height / 3), bas = Math.Min(35, Height / 4);    // marges réduites sur un petit graphique
            // A second axis widens the reserved horizontal margin from 90 px to 140 px, leaving
            // room for the right-hand tick labels.
            Rectangle zone = new Rectangle(70, haut, Width - (axes.Count > 1 ? 140 : 90), Height - haut - bas);
            // Nothing is drawn while updating, when there are no points, or when the margins leave
            // less than 20×10 px.
            if (_Remplissage > 0 || libelles.Count == 0 || zone.Width < 20 || zone.Height < 10)
                return;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            StringFormat centre = new StringFormat { Alignment = StringAlignment.Center };

            int x = zone.Left;
            for (int i = 0; i < series.Count; i++)
            {
                using (Brush b = new SolidBrush(_Couleurs[i % _Couleurs.Length]))
                    g.FillRectangle(b, x, haut / 4, 12, 12);
                g.DrawString(Legende(series[i].Value), Font, Brushes.Black, x + 16, haut / 4 - 1);
                // Each legend entry advances by its text width plus 36 px: 16 for the swatch and
                // 20 of gap.
                x += 36 + (int)g.MeasureString(Legende(series[i].Value), Font).Width;
            }
            g.DrawRectangle(Pens.Gray, zone);
            float pas = zone.Width / (float)libelles.Count;
            for (int i = 0; i < libelles.Count; i++)
                g.DrawString(libelles[i], Font, Brushes.Black, new RectangleF(zone.Left + pas * i, zone.Bottom + 4, pas, 2 * Font.Height), centre);

            // Counted over all visible series, and barre keeps counting across axes, so every bar
            // series gets its own slot in each column.
            int nbBarres = series.Count(s => s.Value.Type == TypeGraphSerie.Bar), barre = 0;
            for (int a = 0; a < axes.Count; a++)
            {
                List<int> indices = Enumerable.Range(0, series.Count).Where(i => series[i].Key == axes[a]).ToList();
                List<decimal> valeurs = indices.SelectMany(i => series[i].Value.Donnees).Select(d => d.Valeur).ToList();
                // The scale always includes zero. Values 0 to 230 give a raw step of 46, rounded
                // to 50, so the scale runs 0 to 250. Values −30 to 120 give 30, rounded to 50, so
                // it runs −50 to 150. An axis whose series have no points scales 0 to 1.
                decimal echelon = Echelon((Math.Max(0, valeurs.DefaultIfEmpty().Max()) - Math.Min(0, valeurs.DefaultIfEmpty().Min())) / 5);
                decimal min = Math.Floor(Math.Min(0, valeurs.DefaultIfEmpty().Min()) / echelon) * echelon;
                // Taking min + echelon keeps max above min when every value is zero, so the
                // division in y never divides by zero.
                decimal max = Math.Max(min + echelon, Math.Ceiling(Math.Max(0, valeurs.DefaultIfEmpty().Max()) / echelon) * echelon);
                Func<decimal, float> y = v => zone.Bottom - (float)((v - min) / (max - min)) * zone.Height;
                string format = series[indices[0]].Value.Format;
                // Only the first two axes get tick labels; a third axis still scales its own
                // series but shows no ticks.
                if (a < 2)
                {
                    StringFormat cote = new StringFormat { Alignment = a == 0 ? StringAlignment.Far : StringAlignment.Near, LineAlignment = StringAlignment.Center };
                    float bord = a == 0 ? zone.Left - 4 : zone.Right + 4;
                    using (Pen grille = new Pen(Color.Gainsboro) { DashStyle = DashStyle.Dash })
                        for (decimal v = min; v <= max; v += echelon)
                        {
                            if (a == 0 && v > min && v < max)
                                g.DrawLine(grille, zone.Left + 1, y(v), zone.Right - 1, y(v));
                            g.DrawString(v.ToString(format), Font, Brushes.Black, bord, y(v), cote);
                        }
                    g.DrawString(axes[a], Font, Brushes.DimGray, bord, zone.Top - 2 * Font.Height, new StringFormat { Alignment = cote.Alignment });
                }
                foreach (int i in indices)
                {
                    Serie serie = series[i].Value;
                    Color couleur = _Couleurs[i % _Couleurs.Length];
                    // IndexOf finds a label's first column, so a series that repeats a label draws
                    // both points in the same column.
                    List<PointF> points = serie.Donnees.Select(d => new PointF(zone.Left + pas * (libelles.IndexOf(d.Libelle) + 0.5f), y(d.Valeur))).ToList();
                    using (Brush b = new SolidBrush(couleur))
                    using (Pen p = new Pen(couleur, 2))
                    {
                        if (serie.Type == TypeGraphSerie.Bar)
                        {
                            // Bars share the middle 80% of the column and run from the zero line
                            // to the value. With pas 60 and two bar series, each bar is 24 wide:
                            // the first spans centre−24 to centre, the second centre to centre+24.
                            float largeur = pas * 0.8f / nbBarres;
                            foreach (PointF pt in points)
                                g.FillRectangle(b, pt.X - pas * 0.4f + barre * largeur, Math.Min(pt.Y, y(0)), largeur, Math.Abs(pt.Y - y(0)));
                            barre++;
                        }
                        else
                        {
                            if (points.Count > 1)
                                g.DrawLines(p, points.ToArray());
                            foreach (PointF pt in points)
                                g.FillEllipse(b, pt.X - 3, pt.Y - 3, 6, 6);
                        }
                    }
                    for (int k = 0; k < points.Count; k++)
                        g.DrawString(serie.Donnees[k].Valeur.ToString(serie.Format), Font, Brushes.Black, points[k].X, points[k].Y - Font.Height - 4, centre);
                }
            }
        }

        private static string Legende(Serie Serie)
        {
            return Serie.Total == null ? Serie.Nom : Serie.Nom + " : " + Serie.Total.Value.ToString(Serie.Format);
        }

        // Pas de graduation "rond" (1, 2 ou 5 fois une puissance de 10) au moins égal à Brut.
        private static decimal Echelon(decimal Brut)
        {
            if (Brut <= 0)
                return 1;
            // Brut 46 gives p 10 and r 4.6, rounded up to 5, so 50. Brut 0.3 gives p 0.1 and r 3,
            // so 0.5. A Brut of zero or less falls back to 1.
            double p = Math.Pow(10, Math.Floor(Math.Log10((double)Brut)));
            double r = (double)Brut / p;
            return (decimal)((r <= 1 ? 1 : r <= 2 ? 2 : r <= 5 ? 5 : 10) * p);
        }
    }
}
