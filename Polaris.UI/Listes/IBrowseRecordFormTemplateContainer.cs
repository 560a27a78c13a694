/*
 * Contract of a window hosting a record form: it returns the form, sets its title and enables or
 * disables validation.
 */
namespace Listes
{
    // Fenêtre qui porte une fiche d'enregistrement.
    public interface IBrowseRecordFormTemplateContainer
    {
        IBrowseRecordFormTemplate GetContain();
        void SetTitle(string Title);
        void InitGetBack();
        void SetCanGetBack(bool Value);
        bool GetCanGetBack();
        void EnableValider();
        void DisableValider();
    }
}
