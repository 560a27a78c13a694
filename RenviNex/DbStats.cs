using RepCommon;

namespace RenviNex
{
    /// <summary>
    /// Statistiques de l'etat des base de données de réplication
    /// </summary>
    public class RepDbStats
    {
        public ulong DBSize = 0; // En octets

        /// <summary>
        /// Created up front so a new instance never holds a null counter object.
        /// </summary>
        public CacheOperationStats OpQueue = new CacheOperationStats(); //  Compteurs des opérations par type dans la queue
        public RepDbStats()
        {
        }
    }

}
