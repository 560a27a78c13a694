/*
 * Three in-memory list views: campaign figures, campaign client filters and SMS send jobs. Each
 * constructor declares translated column headers and fills each row through AppelLigneParLigne by
 * writing cell i of Ligne.data for column i, so headers and cell indexes must change together.
 */
using Browse;
using Listes;
using ralrifen_GestionStock.Metier.Client;

namespace Mailing
{
    // Chiffres d'une campagne (MetierMailing.InfoMailing) : libellé et valeur.
    public class BrowseStat : BrowseMem<MetierMailing.InfoMailing>
    {
        public BrowseStat()
        {
            Columns.Add(new BrowseColumnHeader { Text = LoadResources.LoadPack.Translate("Information"), Width = 180 });
            Columns.Add(new BrowseColumnHeader { Text = LoadResources.LoadPack.Translate("Valeur"), Width = 90, TextAlign = System.Windows.Forms.HorizontalAlignment.Right });
            AppelLigneParLigne += (Liste, Donnee, Ligne) =>
            {
                Ligne.data[0].donnee = Donnee.Libelle;
                // Whole values show no decimals and the others show two: 12 gives "12", 12.5 gives
                // "12.50".
                Ligne.data[1].donnee = Donnee.Valeur.ToString(Donnee.Valeur == decimal.Truncate(Donnee.Valeur) ? "0" : "0.00");
            };
        }
    }

    // Filtres de sélection des clients d'une campagne, dans leur ordre d'application.
    public class BMailingFilter : BrowseMem<MetierMailing.MailingFilter>
    {
        public BMailingFilter()
        {
            Columns.Add(new BrowseColumnHeader { Text = LoadResources.LoadPack.Translate("Filtres"), Width = 340 });
            AppelLigneParLigne += (Liste, Donnee, Ligne) => Ligne.data[0].donnee = Donnee.Libelle;
        }
    }

    // Travaux d'envoi de SMS : date, titre, statut, destinataires, crédit prévu et réel.
    public class BrowseEnvoi : BrowseMem<norroZo.Utilitaire.SendSMS.Travail>
    {
        public BrowseEnvoi()
        {
            // Six headers, one per cell written below, all 90 pixels wide.
            foreach (string t in new[] { "Date", "Titre", "Statut", "Destinataires", "Crédit prévu", "Crédit réel" })
                Columns.Add(new BrowseColumnHeader { Text = LoadResources.LoadPack.Translate(t), Width = 90 });
            AppelLigneParLigne += (Liste, Donnee, Ligne) =>
            {
                // "g" is the general short date and short time pattern of the current culture.
                Ligne.data[0].donnee = Donnee.date.ToString("g");
                // A job without a message gets a null title instead of throwing.
                Ligne.data[1].donnee = Donnee.message?.titre;
                Ligne.data[2].donnee = Donnee.statut;
                Ligne.data[3].donnee = Donnee.cpt_total_envoi;
                Ligne.data[4].donnee = Donnee.credit_sms_prevu;
                Ligne.data[5].donnee = Donnee.credit_sms_reel;
            };
        }
    }
}
