/*
 * Transaction can be called several times. Only the Commit matching the first call sends anything,
 * and RollBack drops everything at once. While a transaction is open, instructions with default
 * options are merged into one batch, and any others are kept as separate jobs. The cache store and
 * ParamsSet are static, so every instance shares them, including those made by GetNewConnexion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenviNex;
using RenviNex.Replication;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace LienSGBDM
{
    // Contexte métier du poste client : la base par le pool du poste, les écritures par le service de réplication.
    // Une transaction garde les instructions sur le poste et Commit les envoie en un seul travail.
    public class ContexteFrontEnd : ContexteMetier
    {
        private static readonly UCacheStore _Caches = new UCacheStore();
        private static readonly ParamsSet _ParamsSet = new ParamsSet();
        /// <summary>
        /// Static and created on first use from the WebAPI of whichever instance asks first.
        /// </summary>
        private static ApiClientsManager _APIs;
        private readonly object _Sync = new object();
        private ContexteTransaction _Transaction;
        private Instructions _EnTransaction;
        private List<RepJob> _JobsEnTransaction;

        private static RepJob CreerJob(Instructions Instructions, RepPriorities RepPriorities, JobTypes JobTypes, string[] No_Magasins, bool Differee)
        {
            // A null store list becomes an empty array.
            RepJob Job = new RepJob(Instructions) { Priority = RepPriorities, JobType = JobTypes, No_Magasins = No_Magasins ?? new string[0] };
            if (Differee)
                Job.F |= OperationFlag.Differed;
            return Job;
        }

        public ContexteFrontEnd(ProgressTraitment ProgressTraitment)
            : base(ProgressTraitment, SGBDM.ListeConnexions, Parametre.CurrentUser.Params, SGBDM.Replicateur.CurrentRights, false,
                  SGBDM.NoMagasin, 0, SGBDM.Licence, "", false, false, SGBDM.Licence.NUR, false, "", false)
        {
        }

        public override UCacheStore CacheStore => _Caches;
        public override ParamsSet ParamsSet => _ParamsSet;
        public override string TmpExePath => new RepConfig().TmpExePath;

        public override WebAPI WebAPI
        {
            get { return _WebAPI ?? (_WebAPI = new WebAPI(SGBDM.Replicateur.Host, SGBDM.Replicateur.Port)); }
        }

        public override ApiClientsManager APIs
        {
            get { return _APIs ?? (_APIs = new ApiClientsManager(WebAPI)); }
        }

        public override ContexteMetier GetNewConnexion()
        {
            // The new context shares ProgressTraitment and the static caches, but starts with no
            // transaction.
            return new ContexteFrontEnd(ProgressTraitment);
        }

        public override NoReturns SendToReplicateur(RepJob Job)
        {
            RepMessage m = SGBDM.SendJob(ProgressTraitment, Job);
            // Any answer other than TraitementOk raises RepException carrying the message.
            if (m.AnswerCode != RepMessage.CodeRéponse.TraitementOk)
                throw new RepException(m);
            _Compteur++;
            // On success StrErr carries the returned numbers as XML. If it is empty or not
            // readable, an empty NoReturns is returned.
            return SerializableXml<NoReturns>.LoadFromXML(m.StrErr) ?? new NoReturns();
        }

        public override NoReturns SendToReplicateur(Instructions Instructions, RepPriorities RepPriorities = RepPriorities.Normale,
            JobTypes JobTypes = JobTypes.Standard, string[] No_Magasins = null, bool Differee = false)
        {
            lock (_Sync)
            {
                if (_Transaction != null)
                {
                    // Only instructions with every default option join the shared batch. A
                    // priority, job type, target store or deferred flag keeps its own job so the
                    // option survives. Nothing is sent yet, hence the empty result.
                    if (RepPriorities == RepPriorities.Normale && JobTypes == JobTypes.Standard && (No_Magasins == null || No_Magasins.Length == 0) && !Differee)
                        _EnTransaction.Add(Instructions);
                    else
                        _JobsEnTransaction.Add(CreerJob(Instructions, RepPriorities, JobTypes, No_Magasins, Differee));
                    return new NoReturns();
                }
            }
            // Sent outside the lock, so a slow replication call does not block Transaction, Commit
            // or RollBack.
            return SendToReplicateur(CreerJob(Instructions, RepPriorities, JobTypes, No_Magasins, Differee));
        }

        public override ContexteTransaction Transaction(bool Reload = true)
        {
            lock (_Sync)
            {
                if (_Transaction == null)
                {
                    // A random GUID in "N" form: 32 hex digits, no hyphens.
                    _Transaction = new ContexteTransaction { TransactionName = Guid.NewGuid().ToString("N") };
                    _EnTransaction = new Instructions();
                    _JobsEnTransaction = new List<RepJob>();
                }
                // Counts every call, the first included. Commit must be called the same number of
                // times before anything is sent.
                _Transaction.Cpt++;
                return _Transaction;
            }
        }

        public override bool IsTransaction
        {
            get { lock (_Sync) return _Transaction != null; }
        }

        public override NoReturns Commit()
        {
            ContexteTransaction t;
            Instructions envoi;
            List<RepJob> jobs;
            lock (_Sync)
            {
                // Calling Commit with no open transaction, for example after RollBack, raises this
                // error.
                if (_Transaction == null)
                    throw new logger.UEG_Exception(16777375);
                // An inner Commit only decrements the count.
                if (--_Transaction.Cpt > 0)
                    return new NoReturns();
                // The buffers are detached under the lock and sent after it is released. A
                // transaction opened meanwhile starts with fresh buffers.
                t = _Transaction;
                envoi = _EnTransaction;
                jobs = _JobsEnTransaction;
                _Transaction = null;
                _EnTransaction = null;
                _JobsEnTransaction = null;
            }
            // The merged batch goes first, then the separate jobs in queue order, with their
            // results added to retour. If a send throws, the jobs after it are not sent and no
            // event is raised.
            NoReturns retour = envoi.Count == 0 ? new NoReturns() : SendToReplicateur(new RepJob(envoi) { JobType = JobTypes.Standard, No_Magasins = new string[0] });
            foreach (RepJob job in jobs)
                retour.Add(SendToReplicateur(job));
            ContextEventCommitArgs args = new ContextEventCommitArgs(retour);
            // Reload handlers run before closure handlers, both with the combined results.
            t.OnEvReload(args);
            t.OnEvCloture(args);
            return retour;
        }

        public override void RollBack()
        {
            lock (_Sync)
            {
                // Ignores the nesting count: an inner RollBack discards the whole transaction.
                // Nothing was sent, so nothing is undone on the service.
                _Transaction = null;
                _EnTransaction = null;
                _JobsEnTransaction = null;
            }
        }

        // Le poste n'a pas de file de travail ni de zone de dépôt : ce sont celles du service de réplication.
        public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            // Always throws. Queued work must be submitted on the replication service.
            throw new NotSupportedException("La file de travail appartient au service de réplication : " + Work.GetWorkTitle());
        }

        public override string SendFilesToReplicateur(Stream data, string filename_to = null)
        {
            // Always throws, whatever the stream or file name.
            throw new NotSupportedException("Le dépôt de fichiers sur le service de réplication n'est pas disponible depuis le poste.");
        }
    }
}
