// Etat d'une instruction de réplication : première exécution à l'origine (0) ou rejeu sur un autre réplicateur (1).
// Les parties emploient plusieurs noms pour ces deux états : ce sont des alias de même valeur.
using System;

namespace RepCommon
{
    public enum TypeInstruction
    {
        Normale = 0,
        None = 0,
        aucun = 0,
        Sql = 0,
        Post = 0,
        Master = 0,
        Insert = 0,
        Remplacer = 0,

        Replicateur = 1,
        Replica = 1,
        bdd = 1,
        InstructionVbCs = 1,
        ForceEdition = 1,
        INCREMENTALE = 1,
        Memoire = 1,
        IU = 1,
        UPDATEINSERT = 1,
        Locale = 1,
        Update = 1,
        Fermer = 1,
        Complement = 1,
    }

    // Etat d'une opération (colonne operations.flag). Le bit 0x1 marque une opération en erreur ou à reprendre.
    [Flags]
    public enum OperationFlag
    {
        None = 0,
        Prepared = 0x1,
        Failed = 0x1,
        Differed = 0x2,
        Delayed = 0x2,
        ExportCreation = 0x4,
        ModifierOAetID = 0x8,
        NeSauvegardePasCommeDerniere = 0x10,
    }
}
