using System;

namespace RenviNex.Utilitaire.IMessage.Compatibilty
{
    /// <summary>
    /// Serialisation du corp du message
    /// </summary>
    [Serializable]
    public class PolarisIMailBody : TemplateObjet.SerializableXml<PolarisIMailBody>
    {
        /// <summary>
        /// Données pour l'affichage du message
        /// </summary>
        public string RawBody = "";
        /// <summary>
        /// Pièce jointes du message
        /// </summary>
        public PolarisMsgAttachment[] RawAttachments;
    }
}
