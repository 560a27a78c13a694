/*
 * Holds the state that one replication operation shares across its instructions: caches keyed by
 * table, code or article, the registered magic identifiers, the results, and the work to run once
 * the commit is done. Magic identifiers are registered through AddMagic, which fills a dictionary
 * for lookup by ID and a list that keeps registration order. The after-commit jobs and delegates
 * live in lists that are built the first time their public properties are read. The Have...
 * properties test the backing fields without building them.
 */
using System;
using System.Collections.Generic;

namespace RenviNex.Replication
{
	public class EspaceOperation
	{
		internal Dictionary<uint, Instruction> _DicID;
		internal Dictionary<uint, AutoCalCul> _DicAutoID;
		internal bool _Plan;
		internal List<InstPlantAchat._InfoPlan> _InfoPlans;
		internal List<string> _ListCollection;
		internal Dictionary<string, DateTime[]> _DicCollection;
		internal RepJob.OperationWay _OpWay;
		internal bool HaveOperationDelayed;
		internal bool _CommitDone;
		internal readonly RepEnvironment Environment;

		internal Dictionary<string, Operation.InfoTableMax> _DicInfoTableMax = new Dictionary<string, Operation.InfoTableMax>();
		internal Dictionary<string, Operation.InfoTableMax> _DicInfoCodeMax = new Dictionary<string, Operation.InfoTableMax>();
		internal HashSet<string> _DicCountTaille = new HashSet<string>();
		internal HashSet<string> _DicCountTailleGencod = new HashSet<string>();
		internal HashSet<string> _DicCountTailleScriptGencod = new HashSet<string>();
		internal Dictionary<string, bool> _DicCountTailleScriptGencodTaille = new Dictionary<string, bool>();
		internal Dictionary<string, bool> _DicCritmod = new Dictionary<string, bool>();
		internal Dictionary<string, string> _DicExistArt = new Dictionary<string, string>();
		internal HashSet<string> _DicLectureArt = new HashSet<string>();
		internal Dictionary<string, string> _DicMonnaiesMagasin = new Dictionary<string, string>();
		internal Dictionary<string, string> _DicCritGrille = new Dictionary<string, string>();
		internal Dictionary<string, InstArticle.GuessPrice> _DicGuessPrices = new Dictionary<string, InstArticle.GuessPrice>();
		internal Dictionary<TagOperation, Dictionary<string, List<RepJob>>> _DicOperation = new Dictionary<TagOperation, Dictionary<string, List<RepJob>>>();
		/// <summary>
		/// Fields.ValeurChampWithMagicMap looks this up by MagicID to supply the value of a magic
		/// field whose own value is empty.
		/// </summary>
		internal Dictionary<uint, NoReturns.IDRetour> _DicMagic = new Dictionary<uint, NoReturns.IDRetour>();
		internal List<NoReturns.IDRetour> _ListMagic = new List<NoReturns.IDRetour>();
		internal Dictionary<string, long> _MaxCode = new Dictionary<string, long>();
		internal ReplicationDaemon.TriggerContext _TriggersCtx = new ReplicationDaemon.TriggerContext();
		internal CacheOperationStats _Stats = new CacheOperationStats();
		public readonly NoReturns Results = new NoReturns();
		internal List<RenviNex.Replication.Utilities.GenedOps> GeneratedOps = new List<RenviNex.Replication.Utilities.GenedOps>();

		internal EspaceOperation(RepEnvironment Environment)
		{
			this.Environment = Environment;
		}

		/// <summary>
		/// Dictionary.Add throws on an IDMagic that is already registered, and it runs before the
		/// list insert, so a duplicate leaves the list unchanged and the two collections stay in
		/// step.
		/// </summary>
		public void AddMagic(NoReturns.IDRetour id)
		{
			this._DicMagic.Add(id.IDMagic, id);
			this._ListMagic.Add(id);
		}

        /// <summary>
        /// Returns false both when the list was never built and when it is empty. Reading the
        /// backing field here avoids creating the list, which reading JobsAfterCommit would do.
        /// </summary>
        public bool HaveInstrsAfterCommit
        {
            get
            {
                if (this._JobAfterCommit == null || this._JobAfterCommit.Count < 1)
                {
                    return false;
                }
                return true;
            }
        }

        public bool HaveCallsAfterCommit
        {
            get
            {
                if (this._CallsAfterCommit == null || this._CallsAfterCommit.Count < 1)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Stores a delegate with its arguments so the call can be deferred. Call uses
        /// DynamicInvoke, which binds the arguments at run time and wraps any exception thrown by
        /// the target in a TargetInvocationException.
        /// </summary>
        public class DelegateToCall
        {
            private Delegate Handler;
            private Object[] Params;

            public DelegateToCall(Delegate Handler, params object[] Args)
            {
                this.Handler = Handler;
                this.Params = Args;
            }

            public void Call()
            {
                this.Handler.DynamicInvoke(this.Params);
            }
        }

        private List<RepJob> _JobAfterCommit;
        private List<DelegateToCall> _CallsAfterCommit;

        /// <summary>
        /// The list is built on first read, so callers can add to it without a null check, and
        /// every later read returns the same list.
        /// </summary>
        public List<RepJob> JobsAfterCommit
        {
            get
            {
                if (this._JobAfterCommit == null)
                {
                    this._JobAfterCommit = new List<RepJob>();
                }
                return this._JobAfterCommit;
            }
        }

        public List<DelegateToCall> CallsAfterCommit
        {
            get
            {
                if (this._CallsAfterCommit == null)
                {
                    this._CallsAfterCommit = new List<DelegateToCall>();
                }
                return this._CallsAfterCommit;
            }
        }
    }
}
