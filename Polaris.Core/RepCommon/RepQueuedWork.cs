// Travail mis en file d'attente du démon (message, tâche différée...) : stocké en XML puis exécuté par Run.
using System;
using System.Data;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepCommon
{
    public abstract class RepQueuedWork : SerializableXml<RepQueuedWork>
    {
        // Nombre de travaux de ce type exécutés en même temps.
        public virtual int MaxProcessOfThisType => 1;

        // Type de traitement : les travaux d'un même type partagent la limite MaxProcessOfThisType.
        public virtual string ProcessType => GetType().FullName;

        // Appelé à la mise en file : vrai si le travail doit être stocké pour être exécuté plus tard.
        public virtual bool OnEnqueue(ProgressTraitment traitment, IDbConnection sqlConnection, VNWDaemon daemon)
        {
            return true;
        }

        public virtual string GetWorkTitle()
        {
            return ToString();
        }

        public abstract void Run(ProgressTraitment workingTraitment, VNWDaemon parentDaemon, DateTime ExecutionDate);
    }
}
