namespace RenviNex.Utilitaire.TacheCron
{
    /// <summary>
    /// Interface pour le contrôle contenant
    /// la configuration de TâcheCron
    /// </summary>
    public interface ICronConfControl
    {
        /// <summary>
        /// Méthode pour générer la configuration
        /// </summary>
        /// <returns>La configuration au format yaml</returns>
        string SaveToString();
        /// <summary>
        /// Méthode pour charger la configuration depuis le texte yaml
        /// </summary>
        /// <param name="XML">Configuration au format yaml</param>
        void LoadFromString(string XML);
        /// <summary>
        /// Méthode pour renseigner le numéro de profil du contrôle.
        /// </summary>
        /// <param name="NoProfil">Numéro de profil</param>
        void PostData(string NoProfil);
    }
    /// <summary>
    /// Interface pour le contrôle contenant
    /// la configuration de TâcheCron
    /// </summary>
    public interface ICronConfControlPlus : ICronConfControl
    {
        /// <summary>
        /// Méthode pour renseigner manuellement
        /// la date de dernière exécution
        /// </summary>
        /// <param name="LastExecution">Date de dernière exécution</param>
        void SetLastExecution(System.DateTime LastExecution);
    }
}
namespace RenviNex.Utilitaire.TacheCron
{
    /// <summary>
    /// Flags enum with one bit per method, so methods combine: File | Email = 5 (0b_0101). A new
    /// method must take the next free bit (0b_0001_0000), never zero or a used value.
    /// </summary>
    [System.Flags]
    public enum SendWorkMethods
    {
        [System.ComponentModel.Description("Chemin sur le serveur")]
        File = 0b_0000_0001,
        /// <summary>
        /// This single bit covers FTP, SFTP and IMAP alike; the enum cannot tell them apart.
        /// </summary>
        [System.ComponentModel.Description("Sur un serveur externe via FTP/SFTP/IMAP")]
        FTP = 0b_0000_0010,
        [System.ComponentModel.Description("Envoi par courrier électronique")]
        Email = 0b_0000_0100,
        [System.ComponentModel.Description("Envoi par messagerie interne")]
        IMsg = 0b_0000_1000
    }
}
