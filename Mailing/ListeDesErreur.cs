/*
 * Lists the invalid phone numbers of one SMS send job with the reason for each. On Load the
 * numbers are fetched through SendSMS.GetAdressesInvalidesSMS inside SGBDM.Action into a local
 * list, and the completion callback hands that list to Affiche, which binds it and draws the rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Browse;
using LienSGBDM;
using LoadResources;
using norroZo.Utilitaire;
using TemplateObjet;
using ZalvarenControl.Templates;

namespace Mailing
{
    // Numéros invalides d'un travail d'envoi de SMS (comm-api) et la raison de leur échec.
    public class ListeDesErreur : AvForm.VForm
    {
        private readonly int _IdTravail;
        private readonly BListeErreur Liste = new BListeErreur { Name = "bListeErreur" };

        public ListeDesErreur(int id_travail)
        {
            _IdTravail = id_travail;
            Text = LoadPack.StringFormat("Numéros invalides du travail {0}", id_travail);
            ClientSize = new System.Drawing.Size(460, 360);
            Liste.Columns.Add(new BrowseColumnHeader { Text = LoadPack.Translate("Téléphone"), Width = 140 });
            // The error column casts the first value of the row to an enum and displays its
            // description.
            Liste.Columns.Add(new BrowseColumnHeader { Text = LoadPack.Translate("Erreur"), Width = 290, procStyle = (p, c, v) => ((Enum)v[0]).ReturnDescription() });
            Liste.SetBounds(6, 6, 448, 312);
            Liste.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            VButtonTemplate fermer = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Fermer, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            fermer.SetBounds(364, 326, 90, 26);
            fermer.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { Liste, fermer });
            // Fetching on Load rather than in the constructor means the query runs only when the
            // window is opened.
            Load += (s, e) =>
            {
                // A fresh list for each load is captured by both lambdas, so the callback displays
                // what the action filled.
                List<SendSMS.AdresseInvalide> adresses = new List<SendSMS.AdresseInvalide>();
                SGBDM.Action(this, c => new SendSMS(c).GetAdressesInvalidesSMS(c, _IdTravail, adresses), t => Affiche(adresses));
            };
        }

        private void Affiche(List<SendSMS.AdresseInvalide> Adresses)
        {
            Liste.Liste = Adresses;
            Liste.GeneListeNonThread();
        }
    }
}
