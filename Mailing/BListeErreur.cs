/*
 * Lists invalid SMS addresses. Each row shows the phone number in column 0 and the return code,
 * wrapped in a one-element array, in column 1.
 */
using Listes;
using RepCommon;
using RenviNex;
using TemplateRecord;
using ZalvarenControl;

namespace Mailing
{
    class BListeErreur : BrowseMem<norroZo.Utilitaire.SendSMS.AdresseInvalide>
    {
        public BListeErreur()
        {
            AppelLigneParLigne += (Liste, DonneeDansListe, Ligne) =>
            {
                Ligne.data[0].donnee = DonneeDansListe.Tel;
                Ligne.data[1].donnee = new object[] { DonneeDansListe.CodeDeRetour };
            };
        }
    }
}
