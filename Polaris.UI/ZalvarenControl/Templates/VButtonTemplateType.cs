/*
 * Templates for VButtonTemplate; Confirm shares Valider's label and BfVerrCan shares Fermer's.
 */
namespace ZalvarenControl.Templates
{
    public enum VButtonTemplateType
    {
        Default,
        Selection,
        Confirm,
        Valider,
        Annuler,
        Fermer,
        BfVerrCan,
        Modifier,
        Supprimer
    }
}
