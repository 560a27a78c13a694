using System;

namespace RenviNex.Utilitaire.IMessage.Compatibilty
{
    /// <summary>
    /// Pièce jointe d'un message
    /// </summary>
    [Serializable]
    public class PolarisMsgAttachment
    {
        /// <summary>
        /// Obsolète, ne plus utiliser !
        /// </summary>
        [Obsolete("Ne pas utiliser PolarisMsgAttachment, utilisez MetierMsgAttachment")]
        public PolarisMsgAttachment() { }

        /// <summary>
        /// Nom de la pièce jointe
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Contenu de la pièce jointe codé en base 64
        /// </summary>
        public string B64Encoded = "";

        /// <summary>
        /// Retourne le contenu des données en buffer octet.
        /// </summary>
        public byte[] GetBuffer()
        {
            // An empty string gives an empty array. Text that is not valid base 64 throws
            // FormatException.
            return Convert.FromBase64String(B64Encoded);
        }
    }
}
