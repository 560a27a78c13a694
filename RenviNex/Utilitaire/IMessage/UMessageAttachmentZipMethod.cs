namespace RenviNex.Utilitaire.IMessage
{
    /// <summary>
    /// Méthode de compression pour les pièces jointes de IMessage
    /// </summary>
    public enum UMessageAttachmentZipMethod : int
    {
        /// <summary>
        /// Aucune compression en-dessous d'un seuil de taille
        /// </summary>
        Auto,
        /// <summary>
        /// Aucune compression
        /// </summary>
        NoCompression,
        /// <summary>
        /// Standard zip
        /// </summary>
        Zip,
        // noms utilisés par 004 UMessage
        MODEZIP_NONE = NoCompression,
        /// <summary>
        /// The aliases share the values of NoCompression and Zip, so converting such a value to
        /// text may give either name. Auto, being 0, is the default.
        /// </summary>
        MODEZIP_ZIP = Zip
    }
}
