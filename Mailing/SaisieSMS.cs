/*
 * Hosts the SMS editor in a mailing screen and ties its buttons to a mailing filter object
 * assigned through MetierFiltreMailing. Assigning that object enables sending when the object
 * supports it and loads its stored message. SaisieSMS_Load then has the object initialise its SMS
 * data and reloads the text. Save and send both copy the edited text into the object's mailing
 * parameters before running database work through SGBDM.Action. Send then opens a DemandeEnvoie
 * dialog on the job that work produced.
 */
using System;
using System.Windows.Forms;

using ZalvarenControl;

using LoadResources;
using DesignProgress;
using RenviNex;
using TemplateObjet.API;
using IOLicence;
using LienSGBDM;

using ralrifen_GestionStock.Metier.Client;
using static norroZo.Utilitaire.SendSMS;

namespace Mailing
{
    public partial class SaisieSMS : vSaisieSMS
    {
        public SaisieSMS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until the host assigns it. While null, the send button stays disabled and
        /// SaisieSMS_Load returns without doing anything.
        /// </summary>
        IMetierFiltreMailing _MetierFiltreMailing = null;
        internal IMetierFiltreMailing MetierFiltreMailing
        {
            get
            {
                return _MetierFiltreMailing;
            }
            set
            {
                this._MetierFiltreMailing = value;
                if (_MetierFiltreMailing != null)
                {
                    // Sending is offered only when the filter object reports SupportEnvoie.
                    vExportation.Enabled = _MetierFiltreMailing.SupportEnvoie;

                    //les champs à remplir
                    this.SmsMessage = _MetierFiltreMailing.GetMailingParams().SmsMessage;
                }
                else
                {
                    vExportation.Enabled = false;
                }
            }
        }
        private void vExportation_Click(object sender, EventArgs e)
        {
            // Both buttons require the SMS right. Without it a translated error is shown and
            // nothing is saved or sent.
            if (!SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.ENVOIE_SMS))
            {
                System.Windows.Forms.MessageBox.Show(this.FindForm(), LoadPack.Translate("Vous n'avez pas le droit de poster des SMS/MessageMobile."), LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A 7-character text such as "Bonjour" stops here. Texts of 8 characters or more go
            // on.
            if (SmsMessage.Length < 8)
            {
                System.Windows.Forms.MessageBox.Show(this.FindForm(), LoadPack.Translate("Le message doit faire plus de 8 caractères pour être envoyé"), LoadPack.Translate("Envoi SMS"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Travail travail = null;
            var texte=SmsMessage; 

            // Typing only updates the base class field, so the text is pushed into the mailing
            // parameters here so that Sauvegarde persists it.
            this._MetierFiltreMailing.GetMailingParams().SmsMessage = texte;
            
            // The first delegate saves, then builds the job in the same context. The job reaches
            // the second delegate through the captured travail, and the dialog opens only when
            // SetEnvoiPublicPostage returned a non-null job.
            SGBDM.Action(this.FindForm(),
            delegate(ContexteFrontEnd c)
            {
				_MetierFiltreMailing.Sauvegarde(c, false);
                travail=this._MetierFiltreMailing.SetEnvoiPublicPostage(c, texte, false);
            },
            delegate(Traitment t)
            {
                if (travail != null)
                {
                    new DemandeEnvoie(travail, _MetierFiltreMailing.SendSMS).ShowOwned(this.FindForm());
                }
            });
        }

        private void vGestion_Click(object sender, EventArgs e)
        {
            if (!SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.ENVOIE_SMS))
            {
                System.Windows.Forms.MessageBox.Show(this.FindForm(), LoadPack.Translate("Vous n'avez pas le droit de gérer des SMS/MessageMobile."), LoadPack.Translate("Droits"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            new InformationSMS().ShowOwned(this.FindForm());
        }

        /// <summary>
        /// A appeler dans le load du windows
        /// </summary>
        public void SaisieSMS_Load()
        {
            // Must run after MetierFiltreMailing is set and once the control sits on a form,
            // because both are used below. Otherwise it returns without loading.
            if (_MetierFiltreMailing == null || this.FindForm()==null)
            {
                return;
            }
            if (!Parametre.Params.DesignMode)
            {
                SGBDM.Action(this.FindForm(),
                    delegate(ContexteFrontEnd c)
                    {
                        _MetierFiltreMailing.InitSMS(c);
                    },
                    delegate(Traitment t)
                    {
                        // The text is reloaded after InitSMS through the override below, so the
                        // parameters receive the same value again.
                        SmsMessage = _MetierFiltreMailing.GetMailingParams().SmsMessage;
                        
                    });
            }
        }

        public override string SmsMessage
        {
            get
            {
                return base.SmsMessage;
            }
            set
            {
                base.SmsMessage = value;
                
                // Keeps the mailing parameters in step with values set through this property.
                // Keystrokes in the box bypass it, because the base class writes its field
                // directly.
                if (_MetierFiltreMailing != null) //dans le designer el n'existe pas
                {
                    _MetierFiltreMailing.GetMailingParams().SmsMessage = value;
                }

            }
        }

        private void vSauvegard_Click(object sender, EventArgs e)
        {
            var texte=SmsMessage; 

            // Same copy as in vExportation_Click, followed by a save only. Nothing runs after the
            // save completes.
            this._MetierFiltreMailing.GetMailingParams().SmsMessage = texte;
            
            SGBDM.Action(this.FindForm(),
                delegate(ContexteFrontEnd c)
                {
                    _MetierFiltreMailing.Sauvegarde(c, false);
                },
                delegate(Traitment t)
                {
                    
                });
        }

    }
}
