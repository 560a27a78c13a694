/*
 * A scheduled task that builds and saves one SMS campaign for the run day from the settings held
 * in _Configuration. The campaign can narrow recipients to a date-based condition, generate
 * vouchers and queue the SMS send when configured.
 */
using System;
using norroZo.Utilitaire;
using RenviNex;
using RenviNex.Replication;
using RepCommon;
using ralrifen_GestionStock.Metier.Client;

namespace ralrifen_GestionStock.Utilitaire
{
    // Tâche d'envoi automatique de SMS (réglages SMSAutoOptions, éditeur AutoSMS) : crée la campagne du jour.
    public class CronTacheAutoSMS : CronTacheWithArgs<SMSAutoOptions>
    {
        /// <summary>
        /// Indexed by TypeFiltre. {0} receives the SQL date and {1:MM-dd} the day itself, so 14
        /// March gives '03-14', which matches birthdays in any year.
        /// </summary>
        private static readonly string[] _Dates = { null, "to_char(m.date_naissance, 'MM-DD') = '{1:MM-dd}'", "m.date_evt1 = '{0}'", "m.date_evt2 = '{0}'" };

        public CronTacheAutoSMS() { _Configuration = new SMSAutoOptions(); }

        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            MetierMailing m = CreeCampagne(ctx, DateTime.Today);
            OutArgs.Message = LoadResources.LoadPack.StringFormat("Campagne {0} créée", m.GetMailingLibelle());
        }

        // Campagne du jour : les paramètres des réglages, restreints aux clients dont la date du TypeFiltre tombe ce jour.
        public MetierMailing CreeCampagne(ContexteMetier ctx, DateTime Jour)
        {
            MetierMailing m = new MetierMailing();
            MetierMailing.MailingParams p = m.GetMailingParams();
            p.Copie(_Configuration.GetMailingParams());
            int t = _Configuration.TypeFiltre;
            // A TypeFiltre of 0 or outside 1..3 gives an empty condition, leaving only the filters
            // copied from the settings.
            p.Condition = t > 0 && t < _Dates.Length ? string.Format(_Dates[t], StringSQL.FormatSQLDate(Jour), Jour) : "";
            // An empty Libelle falls back to "SMS auto". The ISO day is appended, giving, for
            // example, "SMS auto 2026-03-14".
            m.SetMailingLibelle((Libelle == "" ? "SMS auto" : Libelle) + " " + Jour.ToString("yyyy-MM-dd"));
            m.SetMailingDateExp(Jour);
            m.Sauvegarde(ctx, false);
            if (p.Bons != null && p.Bons.GenerationBon)
                m.CalculBons(ctx);
            // Sending is queued only when AutoSMS is set and mobile phone is among the chosen
            // methods.
            if (_Configuration.AutoSMS && p.Methods != null && Array.IndexOf(p.Methods, MetierMailing.TypeEnvoi.TelPortable) >= 0)
                m.SetEnvoiPublicPostage(ctx, p.SmsMessage, true);
            return m;
        }
    }
}
