using System.ComponentModel;

namespace RenviNex.Utilitaire
{
    /// <summary>
    /// Types de lignes
    /// </summary>
    public enum Typeligne
    {
        /// <summary>
        /// Information sur une ligne
        /// </summary>
        [Description("Information")] Information = 0b_0000_0000,
        /// <summary>
        /// Alerte ou avertissement sur une ligne
        /// </summary>
        [Description("Alerte")] Warning = 0b_0000_0001,
        /// <summary>
        /// Erreur sur une ligne
        /// </summary>
        [Description("Erreur")] Erreur = 0b_0000_0010,
        /// <summary>
        /// Erreur critique sur une ligne
        /// </summary>
        [Description("Erreur critique")] Critique = 0b_0000_0011,
        /// <summary>
        /// Max is 63, above every level. Critique (3) equals Warning | Erreur, so values are
        /// levels, not combinable flags.
        /// </summary>
        [Description("")] Max = 0b_0011_1111
    }
}
