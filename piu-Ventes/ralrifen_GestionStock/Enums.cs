namespace ralrifen_GestionStock
{
    // Remise appliquée à une ligne de vente (detvte.statut).
    public enum StatutVte
    {
        cRIEN = 0,
        /// <summary>
        /// cRIEN and STANDARD share 0, so turning 0 into text may give either name.
        /// </summary>
        STANDARD = 0,
        cSolde = 1,
        cPromo = 2,
        cIndefini = 3,
    }

    // Comportement d'un mode de règlement (reglement.comportement).
    public enum ComportementReglement
    {
        cStandard = 0,
        cRetourBonCadeaux = 1,
        cReftourAvoirSurNouvelArticle = 2,
    }

    // Etat de report en stock d'une ligne de vente (detvte.maj) ; 2 = reportée par InstMajDetvteMagic.
    public enum OpMaj
    {
        AReporter = 0,
        Reportee = 2,
        Supprimer = 3,
    }
}
