/*
 * Dialog that changes the SMS sender name through SendSMS.SetExpediteur. On Valider the typed name
 * is trimmed and sent inside SGBDM.Action, and the window closes in that call's completion
 * callback; Fermer closes without sending.
 */
using System;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using norroZo.Utilitaire;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Mailing
{
    // Nom d'expéditeur des SMS du compte comm-api (11 lettres ou chiffres au plus).
    public class ChangeExpediteur : AvForm.VForm
    {
        /// <summary>
        /// MaxLength only limits typing to 11 characters; the characters themselves are not checked
        /// here.
        /// </summary>
        private readonly VTextBox Expediteur = new VTextBox { MaxLength = 11, Name = "vExpediteur" };

        public ChangeExpediteur()
        {
            Text = LoadPack.Translate("Changer l'expéditeur des SMS");
            ClientSize = new System.Drawing.Size(360, 100);
            VLabel libelle = new VLabel { Text = LoadPack.Translate("Expéditeur (11 lettres ou chiffres) :"), AutoSize = true };
            libelle.SetBounds(10, 14, 340, 20);
            Expediteur.SetBounds(10, 36, 340, 22);
            VButtonTemplate valider = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Valider, Name = "vValider" };
            valider.SetBounds(164, 68, 90, 26);
            VButtonTemplate fermer = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Fermer };
            fermer.SetBounds(260, 68, 90, 26);
            fermer.Click += (s, e) => Close();
            valider.Click += (s, e) =>
            {
                // Trimming means spaces typed at either end are not sent, although they counted
                // toward the 11-character limit while typing.
                string nom = Expediteur.Text.Trim();
                // The SMS client is built on the connection passed in by SGBDM.Action, and Close
                // runs as that call's completion callback.
                SGBDM.Action(this, c => new SendSMS(c).SetExpediteur(c, nom), t => Close());
            };
            Controls.AddRange(new Control[] { libelle, Expediteur, valider, fermer });
        }
    }
}
