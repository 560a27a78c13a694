using RenviNex.Utilitaire.TacheCron;

namespace ManagedReports.Cron
{
    // Sortie d'un rapport de tâche planifiée : voies d'envoi (SendWorkMethods) et leurs destinations, format, filtre.
    public class CronReportOptions : TemplateObjet.SerializableXml<CronReportOptions>
    {
        public SendWorkMethods Methods = SendWorkMethods.File;
        public string Filename = "";
        // Serveur externe (ftp://, sftp://, imap://utilisateur:motdepasse@hôte/dossier)
        public string Url = "";
        public string Email = "";
        // Profils destinataires de la messagerie interne (numéros séparés par ;)
        public string Destinataires = "";
        public string Format = "pdf";
        public string CustomReportXMLOptions = "";
        public string XMLFilter = "";
    }
}
