using System;

namespace RepClient.Constantes
{
    // Contenu d'une sauvegarde de la base (tâche CRON de sauvegarde).
    [Flags]
    public enum SauvegardeConfig
    {
        Sauve = 1,
        JetCrid = 2,
        Sauve_Bitmap = 4,
        Sauve_Typage = 8,
        Sauve_Mobile = 16,
        Sauve_NetPublic = 32
    }
}
