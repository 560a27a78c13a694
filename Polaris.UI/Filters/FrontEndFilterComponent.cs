using LienSGBDM;
using Parametre;

namespace Filters
{
    // Filtre des écrans : celui de l'utilisateur connecté (restriction de son profil comprise) sur la base du poste.
    public class FrontEndFilterComponent : UserFilterComponent
    {
        public FrontEndFilterComponent()
            : base(SGBDM.ListeConnexions, CurrentUser.Params, "")
        {
        }
    }
}
