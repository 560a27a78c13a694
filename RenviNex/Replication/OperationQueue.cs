using RepCommon;

using TemplateObjet;
using RepGestionSQL;
using RepCommon.Constantes;

#pragma warning disable 1591

namespace RenviNex.Replication
{
    /// <summary>
    /// Attributs qui porte l'opération
    /// </summary>
    public enum TagOperation
    {
        /// <summary>
        /// These tags have no explicit values, so inserting or reordering one changes the
        /// underlying number of every later tag.
        /// </summary>
        PlanAchat,                             // Instruction qui remonte et descend relativement au PA lors d'une création, ou d'une modif de lien
        UpDate,                                // Tag d'une mise à jour de prix
        DuplicationArticle,                    // Article dupliqué
        ArticleInv,                            // Article suite classique
        Solde,                                 // Article suite méchante Solde
        SoldeGenerationArticle                 // Article suite méchante Solde, les enfants créé lors de la génération doivent suivre la même instruction en création
    }
}
