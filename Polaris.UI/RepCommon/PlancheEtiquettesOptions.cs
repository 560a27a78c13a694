/*
 * Bit flags for a label sheet, combined with |; Aucune (0) means none is set, and OrdreBon |
 * NoCodeBarre is 10.
 */
using System;

namespace RepCommon
{
    // Options d'une planche d'étiquettes.
    [Flags]
    public enum PlancheEtiquettesOptions
    {
        Aucune = 0,
        InterCalaire = 1,
        OrdreBon = 2,
        InvertMoney = 4,
        NoCodeBarre = 8,
        No2ndPrice = 16,
        SaultPage = 32,
        NoPageNumber = 64
    }
}
