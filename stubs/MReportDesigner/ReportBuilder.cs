// Stand-in for the report renderer MReportDesigner (report designer and engine, not available here): the two
// mailing-yield reports of 003 ListePublipostage, rendered from the database as a table with print preview.
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace MReportDesigner.UI.Manager
{
    // Rapport {d009e719-...} : rendement par mailing ; {e4c690ac-...} : le même par code postal. Filtre XML : Mailing (numéros), Date.Mouvement (du, au).
    public class ReportBuilder : AvForm.VForm
    {
        private readonly ListView _Table = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public ReportBuilder(string RapportId, string XmlFilter)
        {
            bool parCP = RapportId == "{e4c690ac-94b0-441d-87ff-9759b026f8e2}";
            Text = LoadResources.LoadPack.Translate(parCP ? "Rendement des mailings par code postal" : "Rendement des mailings");
            Size = new System.Drawing.Size(700, 400);
            Dictionary<string, List<string>> f = XElement.Parse(XmlFilter).Elements("filter")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Elements("v").Where(v => (string)v.Attribute("mode") == "Include").Select(v => v.Value).OrderBy(v => v).ToList());
            List<string> mailings = f.ContainsKey("Mailing") ? f["Mailing"].Select(v => long.Parse(v).ToString()).ToList() : new List<string>();
            string where = "r.no_entmail IN (" + (mailings.Count == 0 ? "NULL" : string.Join(",", mailings)) + ")";
            if (f.ContainsKey("Date.Mouvement") && f["Date.Mouvement"].Count > 0)
                where += " AND entvte.date_vte BETWEEN '" + f["Date.Mouvement"].First().Replace("'", "") + "' AND '" + f["Date.Mouvement"].Last().Replace("'", "") + "'";
            string cle = parCP ? "ma.libelle, COALESCE(ad.code_postal, '')" : "ma.libelle";
            string sql = "SELECT " + cle + ", COUNT(DISTINCT r.no_membre), COUNT(DISTINCT r.no_ligvte), COALESCE(SUM(r.total), 0), COUNT(DISTINCT r.no_bon_retour) "
                + "FROM _view_d_entmail_retours r JOIN entvte ON entvte.no_entvte = r.no_entvte JOIN mailing ma ON ma.no_mailing = r.no_entmail "
                + (parCP ? "LEFT JOIN membre m ON m.no_membre = r.no_membre LEFT JOIN familleclient fc ON fc.no_familleclient = m.no_familleclient LEFT JOIN adresses ad ON ad.no_adresses = fc.no_adresses " : "")
                + "WHERE " + where + " GROUP BY " + cle + " ORDER BY " + cle;
            foreach (string t in new[] { "Mailing" }.Concat(parCP ? new[] { "Code postal" } : new string[0]).Concat(new[] { "Clients acheteurs", "Tickets", "C.A", "Bons retournés" }))
                _Table.Columns.Add(LoadResources.LoadPack.Translate(t), 110);
            new RepGestionSQL.SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, sql).OnData((r, res) =>
            {
                while (res.DataReader.Read())
                    _Table.Items.Add(new ListViewItem(Enumerable.Range(0, res.DataReader.FieldCount).Select(i => System.Convert.ToString(res.DataReader.GetValue(i))).ToArray()));
            }).Execute();
            Button imprimer = new Button { Text = LoadResources.LoadPack.Translate("Aperçu"), Dock = DockStyle.Bottom };
            imprimer.Click += delegate { Apercu(); };
            Controls.Add(_Table);
            Controls.Add(imprimer);
        }

        private void Apercu()
        {
            using (PrintDocument doc = new PrintDocument { DocumentName = Text })
            using (PrintPreviewDialog d = new PrintPreviewDialog { Document = doc })
            {
                doc.PrintPage += (s, e) =>
                {
                    float y = e.MarginBounds.Top, h = Font.GetHeight(e.Graphics) + 4;
                    e.Graphics.DrawString(Text, Font, System.Drawing.Brushes.Black, e.MarginBounds.Left, y);
                    foreach (string[] l in new[] { _Table.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray() }
                        .Concat(_Table.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray())))
                    {
                        y += h;
                        for (int c = 0; c < l.Length; c++)
                            e.Graphics.DrawString(l[c], Font, System.Drawing.Brushes.Black, e.MarginBounds.Left + 110 * c, y);
                    }
                };
                d.ShowDialog(this);
            }
        }
    }
}
