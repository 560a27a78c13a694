namespace IOLicence
{
    // Type de programme d'un profil (colonne profil.type_prog).
    public enum TokenKind
    {
        Aucun = 0,
        GESTION = 1,
        CAISSE = 2,
    }

    public static class OriginalToken
    {
        // Droits que la licence accorde au programme : son masque ; sans licence, aucun.
        public static Rights GetMasterRights(IOLicence Licence, TokenKind Kind)
        {
            if (Licence == null || Kind == TokenKind.Aucun)
                return new Rights(false);
            return new Rights { Masque = Licence.Droits };
        }
    }
}
