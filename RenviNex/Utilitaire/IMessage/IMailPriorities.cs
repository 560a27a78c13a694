using System.ComponentModel;

namespace RenviNex.Utilitaire.IMessage
{
    /// <summary>
    /// Priorités de mail
    /// </summary>
    public enum IMailPriorities
    {
        /// <summary>
        /// Haute priorité
        /// </summary>
        [Description("Haute")] High = 10,
        /// <summary>
        /// Priorité moyenne (par défaut)
        /// </summary>
        [Description("Moyenne")] Medium = 50,
        /// <summary>
        /// Basse priorité
        /// </summary>
        [Description("Basse")]Low = 90
    }
}
