using System;
using System.Collections.Generic;
using Filters;
using norroZo.Utilitaire;
using RenviNex;
using ralrifen_GestionStock.Metier.Client;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace ralrifen_GestionStock.Utilitaire
{
    // Réglages de l'envoi automatique de SMS (argument XML de sa tâche planifiée) : paramètres d'une campagne sans
    // campagne enregistrée, TypeFiltre (0 = filtres, 1 = anniversaire, 2 = événement 1, 3 = événement 2) et envoi auto.
    public class SMSAutoOptions : SerializableXml<SMSAutoOptions>, IMetierFiltreMailing
    {
        public int TypeFiltre;
        public bool AutoSMS;

        /// <summary>
        /// Holds the parameters and filters in memory only; this class never saves this mailing.
        /// </summary>
        private readonly MetierMailing _Mailing = new MetierMailing();
        /// <summary>
        /// The calls below go through the interface, so they reach MetierMailing's implementation
        /// of IMetierFiltreMailing.
        /// </summary>
        private IMetierFiltreMailing M => _Mailing;

        public MetierMailing.MailingParams Params
        {
            get { return _Mailing.GetMailingParams(); }
            // The value is copied into the held parameters, so get always returns the same object.
            set { _Mailing.GetMailingParams().Copie(value); }
        }

        public MetierMailing.MailingParams GetMailingParams() => Params;
        public List<MetierMailing.MailingFilter> GetMailingFilters() => M.GetMailingFilters();
        public void AddFilters(bool Add, FilterComponent Filtre, IParamsValues UserParams) => M.AddFilters(Add, Filtre, UserParams);
        public void RemoveFilters(MetierMailing.MailingFilter Filtre) => M.RemoveFilters(Filtre);
        public List<MetierMailing.InfoMailing> GetInfoMailing(ContexteMetier ctx, bool Refresh) => M.GetInfoMailing(ctx, Refresh);
        public bool CheckData(ContexteMetier ctx, EventHandler<CheckDataMailingEventArgs> Erreur) => M.CheckData(ctx, Erreur);
        /// <summary>
        /// These settings never send anything themselves.
        /// </summary>
        public bool SupportEnvoie => false;
        // Les réglages s'enregistrent avec leur tâche (ToXml) : il n'y a pas de campagne à écrire.
        public void Sauvegarde(ContexteMetier ctx, bool Controle) { }
        /// <summary>
        /// These calls act on the in-memory mailing.
        /// </summary>
        public void InitSMS(ContexteMetier ctx) => M.InitSMS(ctx);
        public SendSMS.Travail SetEnvoiPublicPostage(ContexteMetier ctx, string Texte, bool EnvoiAuto) => M.SetEnvoiPublicPostage(ctx, Texte, EnvoiAuto);
        public SendSMS SendSMS => M.SendSMS;
    }
}
