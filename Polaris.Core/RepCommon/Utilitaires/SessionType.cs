using System;

namespace RepCommon.Utilitaires
{
    // Sessions connectées au démon auxquelles une notification est diffusée.
    [Flags]
    public enum SessionType
    {
        Aucune = 0,
        Client = 1,
        Replicateur = 2,
        Toutes = Client | Replicateur,
    }
}
