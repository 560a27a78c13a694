// Priorités des files de réplication (4 files, indices 0 à 3) et types de travaux.
using System;
using System.ComponentModel;

namespace RepCommon.Constantes
{
    public enum RepPriorities
    {
        [Description("Normale")] Normal = 0,
        [Description("Normale")] Normale = 0,
        [Description("Normale")] NORMALE = 0,
        [Description("Normale")] MOYENNE = 0,
        [Description("Normale")] Aucune = 0,
        [Description("Solde")] Solde = 1,
        [Description("Stock")] Stock = 2,
        [Description("Gestion")] Gestion = 3,
    }

    // Bit 2 : les instructions ne sont jamais conservées (calcul refait par chaque réplicateur) ;
    // bit 4 : le réplicateur de tête ne les conserve pas.
    [Flags]
    public enum JobTypes
    {
        Standard = 0,
        CIModification = 2,
        REMOTE = 4,
    }
}
