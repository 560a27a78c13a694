using System.Runtime.CompilerServices;
using logger;
using RepCommon;
using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace RenviNex
{
    /// <summary>
    /// Objet contenant un "environnement"
    /// Un environnement est l'ensemble des elements d'exécution d'une application
    /// Celui ci vous permet donc d'executer du code sous des contextes différents
    /// Vos données pour un thread particulier ne viendront plus polluer l'exécution d'un autre thread
    /// L'enjeu du replicateur est justement de repondre à des demandes de clients concurrentes
    /// </summary>
    public class RepEnvironment
    {
        public readonly int IdSlot;

        public readonly ReplicationDaemon Daemon;

        /// <summary>
        /// Only these two can change after construction, and only from within this assembly.
        /// </summary>
        public IOLicence.Rights UserRights { get; internal set; }
        public IParamsValues UserParams { get; internal set; }

        /// <summary>
        /// The constructor always replaces this initial value and that of NoMagasin, so neither
        /// survives.
        /// </summary>
        public readonly int NbReplicateurs = int.MaxValue;
        
        public readonly string NoMagasin = "0";

        /// <summary>
        /// Not set by the constructor, so every environment writes to the same shared log.
        /// </summary>
        public readonly ULog Logs = ULog.AppLog;

        public readonly string macHash = "";

        public RepEnvironment(ReplicationDaemon daemon, int idSlot, int nbReplicateurs,  string noMagasin, IOLicence.Rights userRights, IParamsValues userParams, string macHash)
        {
            IdSlot = idSlot;
            Daemon = daemon;
            NbReplicateurs = nbReplicateurs;
            NoMagasin = noMagasin;
            UserRights = userRights;
            UserParams = userParams;
            this.macHash = macHash;
        }
    }
}
