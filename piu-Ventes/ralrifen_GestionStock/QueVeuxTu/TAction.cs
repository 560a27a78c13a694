/*
 * Entry modes for a sale line, combinable as bits. cProduitsReference and ENREG_VENTE are both
 * zero, meaning no special mode.
 */
using System;

namespace ralrifen_GestionStock.QueVeuxTu
{
    // Mode de saisie d'une ligne de vente (combinables).
    [Flags]
    public enum TAction
    {
        cProduitsReference = 0,
        ENREG_VENTE = 0,
        cInventaire = 1,
        cProduitsMarque = 2,
        cProduitsMarqueEnSolder = 4,
        cProduitsEnRetour = 8,
        cProduitsFinTp = 16,
        cTicketsAPourcentage = 32,
        cProduitsAPointFidelite = 64,
    }
}
