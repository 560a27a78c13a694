// Codes d'erreur communs (messages dans la table des erreurs de logger.UEG_Exception).
using System;

namespace RepCommon
{
    public enum ErrorCodes : uint
    {
        // Le NUR du poste ne correspond pas à celui des numéros de la base : (NUR, NUR local, maximum local).
        NURDisparity = 16777218,
    }

    public static class RepCommonException
    {
        public enum TYPE_ERREUR
        {
            ERROR_FACTORY_BACKUP = 0x100009D,
            ERROR_UPDATE_REPLICATEUR = 33554547,
        }
    }

    public class TypeBaseNonSupporter : Exception
    {
        public TypeBaseNonSupporter()
            : base("Ce type de base de données n'est pas supporté : PostgreSQL est requis.")
        {
        }
    }
}
