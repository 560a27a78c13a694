using IOLicence;
using RepClient;
using TemplateObjet.ParamsControl;

namespace LienSGBDM
{
    // Client du service de réplication, avec le profil connecté, ses droits et son jeton de session.
    public class Replicateur : RepStream
    {
        public Rights CurrentRights = new Rights(false);
        public SessionToken CurrentToken = new SessionToken(TokenKind.Aucun);

        public Replicateur(string Host, int Port)
            : base(Host, Port)
        {
        }

        public IParamsValues CurrentUser
        {
            get { return Parametre.CurrentUser.Params; }
        }
    }

    // Jeton d'une session : le type de programme du profil ; OriginalToken est celui de la connexion.
    public class SessionToken
    {
        public readonly TokenKind Kind;
        public readonly SessionToken OriginalToken;

        public SessionToken(TokenKind Kind, SessionToken OriginalToken = null)
        {
            this.Kind = Kind;
            this.OriginalToken = OriginalToken ?? this;
        }
    }
}
