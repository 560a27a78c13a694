namespace RenviNex.Utilitaire.TacheCron
{
    /// <summary>
    /// Méthodes d'envoi du résultat de la tâche prédéfinies par UMessage
    /// </summary>
    public interface ISendResultCronTask
    {
        /// <summary>
        /// Objet UMessageModele utilisé pour la tâche, doit contenir notamment
        /// les destinataires
        /// </summary>
        IMessage.UMessageModele MsgOut { get; set; }
        /// <summary>
        /// Objet UMessageSanitizer utilisé lors de l'envoi de la
        /// la tâche
        /// </summary>
        IMessage.UMessageSanitizer MsgSanitizer { get; }
    }
}
