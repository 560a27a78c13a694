// Stand-in for the label renderer Clients.Etiquette (label designer and engine, not available here): address labels
// of the clients of a mailing, 3 by 8 per page, in a print preview.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Clients.Etiquette
{
    public class EtiquetteClient : AvForm.VForm
    {
        public string No_EntMail = "";

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            List<string> etiquettes = new List<string>();
            new RepGestionSQL.SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT trim(m.prenom || ' ' || m.nom), COALESCE(ad.adresse, ''), trim(COALESCE(ad.code_postal, '') || ' ' || COALESCE(ad.ville, '')) "
                + "FROM mailingmembre cm JOIN membre m ON m.no_membre = cm.no_membre LEFT JOIN familleclient fc ON fc.no_familleclient = m.no_familleclient "
                + "LEFT JOIN adresses ad ON ad.no_adresses = fc.no_adresses WHERE cm.no_mailing = " + long.Parse(No_EntMail) + " ORDER BY m.nom, m.prenom").OnData((r, res) =>
            {
                while (res.DataReader.Read())
                    etiquettes.Add(res.DataReader.GetString(0) + "\n" + res.DataReader.GetString(1) + "\n" + res.DataReader.GetString(2));
            }).Execute();
            int n = 0;
            PrintPreviewControl apercu = new PrintPreviewControl { Dock = DockStyle.Fill, Document = new PrintDocument { DocumentName = Text } };
            apercu.Document.BeginPrint += delegate { n = 0; };
            apercu.Document.PrintPage += (s, ev) =>
            {
                float l = ev.MarginBounds.Width / 3f, h = ev.MarginBounds.Height / 8f;
                for (int i = 0; i < 24 && n < etiquettes.Count; i++, n++)
                    ev.Graphics.DrawString(etiquettes[n], Font, Brushes.Black, new RectangleF(ev.MarginBounds.Left + l * (i % 3), ev.MarginBounds.Top + h * (i / 3), l, h));
                ev.HasMorePages = n < etiquettes.Count;
            };
            Text = LoadResources.LoadPack.Translate("Etiquettes clients") + " (" + etiquettes.Count + ")";
            Size = new Size(700, 800);
            Controls.Add(apercu);
        }
    }
}
