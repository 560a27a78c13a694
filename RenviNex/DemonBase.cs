/*
 * Provides the base of a replication daemon. It dispatches triggers on replicated data changes,
 * keeps queue and database size statistics, and hands out operation identifiers from several
 * threads. Callbacks register per table, for every table ("*"), or for the whole database. During
 * a pass, _ExecuteTriggersOn is called for each operation: it walks the instruction trees, records
 * each row change in a TriggerContext and fires row triggers. _FinalizeTriggersOn then fires table
 * triggers and database triggers from that recorded data. The OA (per priority), OPID and PKID
 * counters are cached in memory and loaded from the operations table on demand, all under
 * ObjSyncCacheOperationIDAccess. ResetCacheOperations clears them so the next request reloads
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

using logger;

using NetworkLayer;
using NetworkLayer.Comm;
using NetworkLayer.Stats;

using RepClient.Api;

using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;

using RenviNex.Replication;
using RenviNex.Replication.Utilities;
using RenviNex.Utilitaire;

using RepGestionSQL;

using TemplateObjet;
using TemplateObjet.ParamsControl;


namespace RenviNex
{
	/* ***************************************************************************************
	 * ***************************************************************************************
	 * ********************** CLASS DE DÉMON DE RÉPLICATION **********************************
	 * ***************************************************************************************
	 * ***************************************************************************************/
	public abstract class ReplicationDaemon : NetworkLayer.Comm.VNWDaemon
	{
		public RepEnv Env = new RepEnv();
		public UCacheStore Caches = new UCacheStore();

		/// <summary>
		/// Table-specific triggers, keyed by the trimmed, lowercased table name that the
		/// registration methods and _ExecuteTriggersOn both compute, so registrations match
		/// regardless of case or surrounding spaces.
		/// </summary>
		private readonly ConcurrentDictionary<string, TriggersEvents> _TriggersByTableName = new ConcurrentDictionary<string, TriggersEvents>();
		/// <summary>
		/// Triggers registered with table "*"; they run for every table, before the table-specific
		/// ones.
		/// </summary>
		private readonly        TriggersEvents _AllTablesTriggers = new TriggersEvents();
		/// <summary>
		/// Database-level callbacks, run once per finalize pass; the list is only read or written
		/// under a lock on itself.
		/// </summary>
		private readonly List<DbTriggerEventHandler> _DbTriggers = new List<DbTriggerEventHandler>();

		/// <summary>
		/// Entry point for one operation: dispatches each top-level instruction, and the
		/// instruction overload recurses into nested ones.
		/// </summary>
		internal void _ExecuteTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx, Operation operation)
		{
			foreach (Instruction instr in operation.Instructions)
			{
				_ExecuteTriggersOn(ctx, tgctx, instr);
			}
		}
		internal void _ExecuteTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx, Instruction instr)
		{
			// Instructions with DNRAM set are neither recorded nor triggered, but their nested
			// instructions below are still visited.
			if (!instr.DNRAM)
			{
				var table = instr.Table;
				// do only trigers on data
				if (table != null)
				{
					// Normalised so the lookups in tgctx.DataPerTableName and _TriggersByTableName
					// use the same key as registration.
					table = table.Trim().ToLower();

					var trigerEventArg = new EachRowTriggerEventArgs(ctx, tgctx.Operations, instr, table);

					TriggerContext.TriggerContextTableData perTableData;

					if (!tgctx.DataPerTableName.ContainsKey(table))
					{
						perTableData = new TriggerContext.TriggerContextTableData();
						tgctx.DataPerTableName.Add(table, perTableData);
					}
					else
					{
						perTableData = tgctx.DataPerTableName[table];
					}
					// Flags accumulate across rows: an insert then a delete on the same table
					// leaves Create|Delete (1|4 = 5) for the table triggers.
					perTableData.Modifications |= trigerEventArg.TypeModification;
					// The detail list is what table and database triggers later read through
					// GetModifications and SearchModificationsFor.
					perTableData.Detail.Add(trigerEventArg);

					var triggers = _AllTablesTriggers;
					if (triggers != null)
					{
						var subTriggers = triggers.EachRowTriggers;
						if (subTriggers != null)
						{
							// Each callback has its own try block, so one failing trigger is
							// logged and the remaining ones still run.
							foreach (var trg in subTriggers)
							{
								try
								{
									trg(trigerEventArg);
								}
								catch (Exception exc)
								{
									ctx.Logs.Error(exc);
								}
							}
						}
					}
					triggers = null;
					// A table with no registration has no entry here, so only the "*" triggers
					// fire for it.
					if (_TriggersByTableName.TryGetValue(table, out triggers))
					{
						if (triggers != null)
						{
							var subTriggers = triggers.EachRowTriggers;
							if (subTriggers != null)
							{
								foreach (var trg in subTriggers)
								{
									try
									{
										trg(trigerEventArg);
									}
									catch (Exception exc)
									{
										ctx.Logs.Error(exc);
									}
								}
							}
						}
					}

				}
			}
			// Recursion is depth-first, so nested instructions are recorded after their parent in
			// the detail lists.
			if (instr.Instructions != null)
			{
				foreach (Instruction i in instr.Instructions)
				{
					_ExecuteTriggersOn(ctx, tgctx, i);
				}
			}
		}

		/// <summary>
		/// Runs after all operations of the pass have gone through _ExecuteTriggersOn, and relies
		/// on the per-table data they filled in.
		/// </summary>
		internal void _FinalizeTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx)
		{
			foreach (var kv in tgctx.DataPerTableName)
			{
				var tablename = kv.Key;
				// Tables registered in the context with an empty detail list get no table trigger.
				if (kv.Value.Detail.Count > 0)
				{
					var trigerTableEventArg = new TableTriggerEventArgs(ctx, tgctx, tablename, kv.Value.Modifications);

					var triggers = _AllTablesTriggers;
					if (triggers != null)
					{
						var subTriggers = triggers.TableTriggers;
						if (subTriggers != null)
						{
							foreach (var trg in subTriggers)
							{
								try
								{
									trg(trigerTableEventArg);
								}
								catch (Exception exc)
								{
									ctx.Logs.Error(exc);
								}
							}
						}
					}
					triggers = null;
					if (_TriggersByTableName.TryGetValue(tablename, out triggers))
					{
						if (triggers != null)
						{
							var subTriggers = triggers.TableTriggers;
							if (subTriggers != null)
							{
								foreach (var trg in subTriggers)
								{
									try
									{
										trg(trigerTableEventArg);
									}
									catch (Exception exc)
									{
										ctx.Logs.Error(exc);
									}
								}
							}
						}
					}

				}
			}
			// The handlers are copied under the lock and invoked outside it, so a callback may
			// itself call OnDbChangeDo without blocking, and a handler added mid-dispatch waits
			// for the next pass.
			DbTriggerEventHandler[] allDbTriggerEventHandlers;
			lock (_DbTriggers)
			{
				allDbTriggerEventHandlers = _DbTriggers.ToArray();
			}
			var trigerDbEventArg = new DbTriggerEventArgs(ctx, tgctx);
			foreach (var callback in allDbTriggerEventHandlers)
			{
				try
				{
					callback(trigerDbEventArg);
				}
				catch (Exception exc)
				{
					ctx.Logs.Error(exc);
				}
			}
		}

		/// <summary>
		/// Per-pass accumulator shared by all trigger args of that pass; it has no locking, so one
		/// pass is expected to be driven by a single thread.
		/// </summary>
		internal class TriggerContext
		{
			public List<Operation> Operations = new List<Operation>();
			public Dictionary<string, TriggerContextTableData> DataPerTableName = new Dictionary<string, TriggerContextTableData>();
			public TriggerContext() { }
			/// <summary>
			/// Only the operation is kept; the results argument is not stored.
			/// </summary>
			public void Register(Operation operation, NoReturns results)
			{
				Operations.Add(operation);
			}
			public class TriggerContextTableData
			{
				public Modification Modifications;
				public List<EachRowTriggerEventArgs> Detail = new List<EachRowTriggerEventArgs>();
			}
		}


		public delegate void EachRowTriggerEventHandler(EachRowTriggerEventArgs args);
		public delegate void TableTriggerEventHandler(TableTriggerEventArgs args);
		public delegate void DbTriggerEventHandler(DbTriggerEventArgs args);

		/// <summary>
		/// Flags so several kinds of change on one table or row can be combined with |.
		/// </summary>
		[Flags]
		public enum Modification
		{
			None = 0,
			Create = 1,
			Modify = 2,
			Delete = 4,
		}

		public class TriggerEventArgs
		{
			public readonly List<Operation> Operations;
			public readonly ContexteReplicateur Context;

			internal TriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions)
			{
				Operations = allInstructions;
				Context = ctx;
			}
		}
		public class TableBasedTriggerEventArgs : TriggerEventArgs
		{
			public readonly string Table;
			public readonly Modification TypeModification;
			internal TableBasedTriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions, string table, Modification typeModification) : base(ctx, allInstructions)
			{
				Table = table;
				TypeModification = typeModification;
			}
		}
		public class TableTriggerEventArgs : TableBasedTriggerEventArgs
		{
			private TriggerContext _TrgCtx;
			/// <summary>
			/// Operations comes from the shared context, so every table trigger of a pass sees the
			/// same operation list.
			/// </summary>
			internal TableTriggerEventArgs(ContexteReplicateur ctx, TriggerContext tgctx, string table, Modification typeModification) : base(ctx, tgctx.Operations, table, typeModification)
			{
				_TrgCtx = tgctx;
			}

			/// <summary>
			/// Returns the live detail list of this table, or null if nothing was recorded for it.
			/// </summary>
			public IEnumerable<EachRowTriggerEventArgs> GetModifications()
			{
				if (_TrgCtx.DataPerTableName.ContainsKey(Table))
				{
					return _TrgCtx.DataPerTableName[Table].Detail;
				}
				return null;
			}
			public void OnModificationFieldEquals(string fieldName, string value, EachRowTriggerEventHandler callback, bool doItOnce = false)
			{
				if (_TrgCtx.DataPerTableName.ContainsKey(Table))
				{
					EachRowTriggerEventArgs.OnModificationFieldEquals(_TrgCtx.DataPerTableName[Table].Detail, fieldName, value, callback, doItOnce);
				}
			}

			/// <summary>
			/// Returns null rather than an empty sequence when no row matches, and callers must
			/// check for it.
			/// </summary>
			public IEnumerable<EachRowTriggerEventArgs> SearchModificationsFor(string noInterne)
			{
				List<EachRowTriggerEventArgs> trg = null;
				if (_TrgCtx.DataPerTableName.ContainsKey(Table))
				{
					foreach (var i in _TrgCtx.DataPerTableName[Table].Detail)
					{
						if (i.NoInterne == noInterne)
						{
							if (trg == null)
								trg = new List<EachRowTriggerEventArgs>();
							trg.Add(i);
						}
					}
				}
				return trg;
			}
			/// <summary>
			/// ORs the kinds of every change recorded for the row: an insert followed by an update
			/// gives Create|Modify = 3; no change gives None.
			/// </summary>
			public Modification GetModificationTypeFor(string noInterne)
			{
				var mod = Modification.None;
				var all = SearchModificationsFor(noInterne);
				if (all != null)
				{
					foreach (var e in all)
					{
						mod |= e.TypeModification;
					}
				}
				return mod;
			}
		}
		public class DbTriggerEventArgs : TriggerEventArgs
		{
			private TriggerContext _TrgCtx;
			internal DbTriggerEventArgs(ContexteReplicateur ctx, TriggerContext tgctx) : base(ctx, tgctx.Operations)
			{
				_TrgCtx = tgctx;
			}

			/// <summary>
			/// Lowercased names of the tables recorded in this pass.
			/// </summary>
			public IEnumerable<string> Tables { get { return _TrgCtx.DataPerTableName.Keys; } }
			/// <summary>
			/// Without a table, a new list joins the details of every table in dictionary order;
			/// with a table, the live list is returned, or null if that table has no entry.
			/// </summary>
			public IEnumerable<EachRowTriggerEventArgs> GetModifications(string table = null)
			{
				if (table == null)
				{
					var trg = new List<EachRowTriggerEventArgs>();
					foreach (var i in _TrgCtx.DataPerTableName.Values)
					{
						trg.AddRange(i.Detail);
					}
					return trg;
				}
				if (_TrgCtx.DataPerTableName.ContainsKey(table))
				{
					return _TrgCtx.DataPerTableName[table].Detail;
				}
				return null;
			}
		}

		public class EachRowTriggerEventArgs : TableBasedTriggerEventArgs
		{
			public readonly Instruction BaseInstruction;
			public readonly string NoInterne;
			/// <summary>
			/// Inserts, updates and deletes are told apart by their instruction type; any other
			/// type maps to None.
			/// </summary>
			internal static Modification GetTypeModification(Instruction baseInstruction)
			{
				if (baseInstruction is InstructionInsert) return Modification.Create;
				if (baseInstruction is InstructionUpdate) return Modification.Modify;
				if (baseInstruction is InstructionDelete) return Modification.Delete;
				return Modification.None;
			}

			/// <summary>
			/// Only insert or update instructions carry fields, so deletes never match. The
			/// comparison uses string ==, which is ordinal and accepts null. With doItOnce, only
			/// the first matching event gets the callback.
			/// </summary>
			public static void OnModificationFieldEquals(IEnumerable<EachRowTriggerEventArgs> events, string fieldName, string value, EachRowTriggerEventHandler callback, bool doItOnce = false)
			{
				if (events == null) return;
				foreach (var evt in events)
				{
					var i = evt.BaseInstruction as InstructionIU;
					if (i != null && i.Fields.ValeurChamp(fieldName) == value)
					{
						callback(evt);
						if (doItOnce) return;
					}
				}
			}
			/// <summary>
			/// Returns null for deletes, for other non-field instructions, and when the field is
			/// absent.
			/// </summary>
			public string GetField(string fieldName)
			{
				var i = BaseInstruction as InstructionIU;
				if (i != null)
				{
					var f = i.Fields.ReturnObjectIfExists(fieldName);
					if (f != null)
					{
						return f.Value;
					}
				}
				return null;
			}

			/// <summary>
			/// Table is taken from the instruction as given, not from the normalised table
			/// argument, so its case or spacing may differ from the key the args are stored under.
			/// </summary>
			internal EachRowTriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions, Instruction baseInstruction, string table) : base(ctx, allInstructions, baseInstruction.Table, GetTypeModification(baseInstruction))
			{
				BaseInstruction = baseInstruction;
				var i = baseInstruction as InstructionIU;
				if (i != null)
				{
					// For inserts and updates NoInterne is the value of the field named by
					// ChampInterne(); for deletes it is Numero; otherwise it stays null.
					var f = i.Fields.ReturnObjectIfExists(baseInstruction.ChampInterne());
					if (f != null)
					{
						NoInterne = f.Value;
					}
				}
				else
				{
					var d = baseInstruction as InstructionDelete;
					if (d != null)
					{
						NoInterne = d.Numero;
					}
				}
			}
		}


		/// <summary>
		/// Holds handler arrays that are replaced, never changed in place, so dispatch can iterate
		/// a snapshot without locking while registration runs under a lock on this object.
		/// </summary>
		private class TriggersEvents
		{
			public EachRowTriggerEventHandler[] EachRowTriggers;
			public TableTriggerEventHandler[] TableTriggers;

			/// <summary>
			/// Copies into an array one slot longer and publishes it with a single assignment. A
			/// null trigger is ignored; duplicates are kept and run once per registration.
			/// </summary>
			public void Add(EachRowTriggerEventHandler trigger)
			{
				if (trigger == null) return;
				var c = EachRowTriggers;
				var l = c == null ? 0 : c.Length;
				var n = new EachRowTriggerEventHandler[l + 1];
				if (c != null)
				{
					c.CopyTo(n, 0);
				}
				n[l] = trigger;
				EachRowTriggers = n;
			}
			public void Add(TableTriggerEventHandler trigger)
			{
				if (trigger == null) return;
				var c = TableTriggers;
				var l = c == null ? 0 : c.Length;
				var n = new TableTriggerEventHandler[l + 1];
				if (c != null)
				{
					c.CopyTo(n, 0);
				}
				n[l] = trigger;
				TableTriggers = n;
			}
		}

		/// <summary>
		/// "*" selects the shared all-tables set. Any other name is trimmed and lowercased, and its
		/// set is created on first use by GetOrAdd.
		/// </summary>
		public void OnDbChangeForEachRowDo(string table, EachRowTriggerEventHandler callback)
		{
			TriggersEvents triggers;
			if (table == "*")
			{
				triggers = _AllTablesTriggers;
			}
			else
			{
				triggers = _TriggersByTableName.GetOrAdd(table.Trim().ToLower(), (key) => new TriggersEvents());
			}
			if (triggers != null)
			{
				lock (triggers)
				{
					triggers.Add(callback);
				}
			}

		}
		public void OnDbChangeForTableDo(string table, TableTriggerEventHandler callback)
		{
			TriggersEvents triggers;
			if (table == "*")
			{
				triggers = _AllTablesTriggers;
			}
			else
			{
				triggers = _TriggersByTableName.GetOrAdd(table.Trim().ToLower(), (key) => new TriggersEvents());
			}
			if (triggers != null)
			{
				lock (triggers)
				{
					triggers.Add(callback);
				}
			}

		}
		/// <summary>
		/// No null check here; a null callback would throw at dispatch, and the error would be
		/// logged there.
		/// </summary>
		public void OnDbChangeDo(DbTriggerEventHandler callback)
		{
			lock (_DbTriggers)
			{
				_DbTriggers.Add(callback);
			}
		}

		public bool IsIsolated { get { return _IsolationMode; } }
		public bool ModeEcoleCaisse { get { return _ModeEcoleCaisse; } }

		private CacheOperationStats _CacheComputingOp = new CacheOperationStats();
		/// <summary>
		/// Adds stats published between refreshes under a lock on the object; RefreshDbStats later
		/// swaps in a fresh instance.
		/// </summary>
		internal void _PublishStats(CacheOperationStats StatsToAdd)
		{
			var op = _CacheComputingOp;
			if (op != null)
			{
				lock (op)
				{
					op.Nb += StatsToAdd.Nb;
					op.Size += StatsToAdd.Size;
					op.NbErr += StatsToAdd.NbErr;
				}
			}
		}

		/// <summary>
		/// Returns null until the first RefreshDbStats completes, and also while one is reloading
		/// the queue stats. Otherwise it sums the stored queue stats with those published since.
		/// </summary>
		public RepDbStats PeekQueueStats()
		{
			RepDbStats ret = null;

			var opCache = _CacheOp;
			var opCPTCache = _CacheComputingOp;

			// Valeurs stockées (optimisées)
			if (opCache != null)
			{
				ret = new RepDbStats();
				ret.DBSize = _CacheDbSize;

				ret.OpQueue.Nb = opCache.Nb;
				ret.OpQueue.Size = opCache.Size;
				ret.OpQueue.NbErr = opCache.NbErr;

				if (opCPTCache != null)
				{
					ret.OpQueue.Nb += opCPTCache.Nb;
					ret.OpQueue.Size += opCPTCache.Size;
					ret.OpQueue.NbErr += opCPTCache.NbErr;
				}
			}
			return ret;
		}

		/// <summary>
		/// The size query uses PostgreSQL pg_database_size on the pool's database path, with single
		/// quotes doubled because the name is inlined in SQL. A failure only logs a warning and
		/// keeps the previous size.
		/// </summary>
		public void RefreshDbStats(ProgressTraitment InterrogationTraitment, IDbConnection SqlConnection)
		{
			using (InterrogationTraitment.Logs.Do("Calcul de la taille de la base..."))
			{
				try
				{
					_CacheDbSize = Convert.ToUInt64(SQLDirectReader.Scalar(InterrogationTraitment, SqlConnection, $"SELECT COALESCE(pg_database_size('{SqlPool.DbURL.Path?.Replace("'", "''")}'), 0)"));
				}
				catch (Exception ex)
				{
					InterrogationTraitment.Logs.Warning(ex);
				}
			}
			// On reinitialise le cache pendant quelques temps pour ne pas compter deux fois les opérations.
			_CacheOp = null;
			_CacheComputingOp = new CacheOperationStats();
			// On remet à jour le cache de la file
			_CacheOp = CacheOperationStats.RefreshQueueStats(this, InterrogationTraitment, SqlConnection);
		}

		/*=======================================================================================
         *                      UTILITAIRES
         *=======================================================================================*/
		private ulong _CacheDbSize;
		private CacheOperationStats _CacheOp;

		public abstract bool TestingMode { get; }
		public abstract int NbReplicateurs { get; }
		public ulong CurrentOPID { get { return _CacheOPID; } }
		public IOLicence.IOLicenceKeeper Environment	{ get { return _environment; } }
		public RepClient.RepConfig Config { get { return _config; } }

		public abstract bool IsTLR { get; }					/// Replication a tranche logique de repartition
		public abstract bool HaveChild { get; }				/// Est-ce que ce replicateur a des fils

		public abstract ParamsSet ParamsSet { get; }

		private readonly object ObjSyncCacheOperationIDAccess = new object();

		public readonly RepGestionSQL.SqlConnectionsPool SqlPool = new RepGestionSQL.SqlConnectionsPool();
		public readonly IOLicence.IOLicence Licence = new IOLicence.IOLicence();

		protected bool _IsolationMode = false;
		protected bool _ModeEcoleCaisse = false;
		protected IOLicence.IOLicenceKeeper _environment = null;
		protected RepClient.RepConfig _config = null;

		/// <summary>
		/// Liste (de la taille des messages) des priorités à laquelle est associé un pool de OA invalides.
		/// </summary>
		private List<ulong>[] _OAValidities;
		/// <summary>
		/// Created in the constructor; ReInitializeOPIDCache reads it for the highest id already
		/// known for this NUR.
		/// </summary>
		public RepMap LocalReplicationMap;
		public RepMap LocalOldOpsReplicationMap;

		public abstract void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, Utilitaire.IMessage.UMessageAttachment[] Attachements = null, string expediteur = null);
		public abstract void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate = default(DateTime));
		public abstract void SignalNewOperations(RepPriorities Priority, RepJob.OperationWay OpWay, int IdSlot);

		public abstract void RefreshQueueStats();

		public abstract void OnNewDelayedOperations();

		public abstract void Notify(ProgressTraitment BroadcastTraitment, string NoticeMsg, object NoticeData, RepCommon.Utilitaires.SessionType MaskSend, NetworkLayer.Comm.VNWSlot Exception = null);
		public abstract void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, int Percent);
		public abstract void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, string NoProfil, int Percent);

		public abstract ProgressTraitment GetGeneralTraitment();

		public abstract void PlanUpdate(ParamMajPolaris UpdateArgs, ProgressTraitment Traitment);

		public abstract ApiClientsManager GetApiManager();

		protected abstract void OnInitContextEnv(ContexteReplicateur ctx, string noProfil, out IParamsValues p, out IOLicence.Rights r);

		/// <summary>
		/// Each OA handed out stays in its priority's pending list until ConfimOA removes it.
		/// </summary>
		private void _InvalidateOA(RepPriorities Priority, ulong OA)
		{
			lock (_OAValidities)
			{
				_OAValidities[(int)Priority].Add(OA);
			}
		}

		internal void ConfimOA(RepPriorities Priority, ulong OA)
		{
			lock (_OAValidities)
			{
				_OAValidities[(int)Priority].Remove(OA);
			}
		}

		/// <summary>
		/// Total count of handed-out OAs not yet confirmed, across all priorities.
		/// </summary>
		public int GetLockedOAs()
		{
			int InValidItems = 0;

			lock (_OAValidities)
			{
				foreach (var oa in _OAValidities)
				{
					InValidItems += oa.Count;
				}
			}
			return InValidItems;
		}

		/// <summary>
		/// Returns the highest OA below every pending one. Example: cached value 10 with pending
		/// {8, 11} gives min(10, 7, 10) = 7. A pending 0 is skipped to avoid unsigned underflow.
		/// Before the cache is loaded, the result is 0.
		/// </summary>
		public ulong GetMaxLOA(RepPriorities Priority)
		{
			lock (ObjSyncCacheOperationIDAccess)
			{
				if (_CachesOA != null)
				{
					var OldValidOA = _CachesOA[Priority];
					// Note: En theorie, le cache est un seuil au dessou duquel tout est OK
					//	donc on pourrait l'imposer en max...

					lock (_OAValidities)
					{
						foreach (var Item in _OAValidities[(int)Priority])
						{
							if (Item > 0)
							{
								var NewMax = Item - 1;
								if (NewMax < OldValidOA)
									OldValidOA = NewMax;
							}
						}
					}
					return OldValidOA;
				}
			}

			return 0;
		}

		public void ReInitializeOACache(ProgressTraitment GetTraitment, IDbConnection SqlConnection)
		{
			using (GetTraitment.Logs.Do("Mise en cache des clés d'arrivée d'opérations"))
			{
				GetTraitment.Logs.DoStep("attente verrou");
				// Same lock as the OPID and PKID counters, so a reload cannot interleave with
				// GetNewOA.
				GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
				try
				{
					GetTraitment.Logs.DoStep("calcul");
					// Priorities with no row in the operations table keep whatever the new RepOA
					// holds.
					_CachesOA = new RepOA(this);

					var q = $"SELECT priority, COALESCE(MAX(oa), 0) FROM operations GROUP BY priority";
					var rq = (SqlConnection == null)
						? new SQLDirectReader(SqlPool, q)
						: new SQLDirectReader(SqlConnection, q)
						;
					rq.DatasTraitment += (Reader, SqlDataResult) =>
					{
						while (SqlDataResult.DataReader.Read())
						{
							Reader.CancelCheck();
							var priority = SqlDataResult.DataReader.GetInt32(0);
							// Only priorities 0 to NbPrioritiesHandled-1 are cached; other values
							// in the table are logged and skipped.
							if (priority >= 0 && priority < RenviNex.ReplicationDaemon.NbPrioritiesHandled)
							{
								var maxVal = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
								_CachesOA[(RepPriorities)priority] = maxVal;
							}
							else
							{
								GetTraitment.Logs.Warning($"Priorité d'opération «{priority}» non supportée dans la base !");
							}
						}
					};
					rq.Execute(GetTraitment);
				}
				finally
				{
					Monitor.Exit(ObjSyncCacheOperationIDAccess);
				}
			}
		}

		/// <summary>
		/// Called with the lock already held by the same thread when the cache is null,
		/// ReInitializeOACache enters it again, and each entry has its own Monitor.Exit.
		/// </summary>
		internal ulong GetNewOA(ContexteReplicateur ctx, RepPriorities Priority)
		{
			ctx.ProgressTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
			try
			{
				if (_CachesOA == null)
				{
					ReInitializeOACache(ctx.ProgressTraitment, ctx.SqlConnection);
				}

				// Returns the incremented value. Example: a cached 41 becomes 42, 42 is added to
				// the pending list, and 42 is returned.
				var TmpOA = _CachesOA[Priority]++;
				_InvalidateOA(Priority, _CachesOA[Priority]);
				TmpOA = _CachesOA[Priority];
				return TmpOA;
			}
			finally
			{
				Monitor.Exit(ObjSyncCacheOperationIDAccess);
			}
		}

		/// <summary>
		/// Same as the overload above, for callers holding a ProgressTraitment and connection
		/// instead of a context.
		/// </summary>
		internal ulong GetNewOA(ProgressTraitment GetTraitment, IDbConnection SqlConnection, RepPriorities Priority)
		{
			GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
			try
			{
				if (_CachesOA == null)
				{
					ReInitializeOACache(GetTraitment, SqlConnection);
				}

				var TmpOA = _CachesOA[Priority]++;
				_InvalidateOA(Priority, _CachesOA[Priority]);
				TmpOA = _CachesOA[Priority];
				return TmpOA;
			}
			finally
			{
				Monitor.Exit(ObjSyncCacheOperationIDAccess);
			}
		}

		/// <summary>
		/// Initialise ou réinitialize le cache des opérations
		/// </summary>
		public void ReInitializeOPIDCache(ProgressTraitment GetTraitment, IDbConnection SqlConnection)
		{
			using (GetTraitment.Logs.Do("Mise en cache des clés d'opérations..."))
			{
				GetTraitment.Logs.DoStep("attente verrou");
				GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
				try
				{
					GetTraitment.Logs.DoStep("calcul");
					_CacheOPID = 0;
#pragma warning disable 618
					// op_id keeps the NUR in its low 14 bits (mask 16383) and the counter above
					// them. This reads the highest counter among rows carrying this service's NUR.
					new SQLDirectReader(SqlConnection, $"SELECT COALESCE(MAX(op_id), 0) >> {14} FROM operations WHERE (op_id&{16383}) = {Environment.NUR}").OnData((Reader, SqlDataResult) =>
					{
						while (SqlDataResult.DataReader.Read())
						{
							_CacheOPID = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
						}
					}).Execute(GetTraitment);
#pragma warning restore 618

					GetTraitment.Logs.DoStep("calcul depuis maxtable");
					new SQLDirectReader(SqlConnection, "SELECT max_no_interne FROM maxtable WHERE nomtable = 'operations'").OnData((Reader, sqlResult) =>
					{
						while (sqlResult.DataReader.Read())
						{
							Reader.CancelCheck();
							var LocalMaxDevice = Convert.ToUInt64(sqlResult.DataReader.GetValue(0));
							// Verif device (compat version ancienne)
							var LocalDevice = (LocalMaxDevice & 16383UL);
							// A non-zero maxtable value whose low bits hold another NUR aborts the
							// reload with an exception.
							if (((long)LocalDevice != Environment.NUR) && (LocalMaxDevice != 0))
								throw new UEG_Exception(ErrorCodes.NURDisparity, Environment.NUR, LocalDevice, LocalMaxDevice);


							LocalMaxDevice = LocalMaxDevice >> 14;
							if (_CacheOPID < LocalMaxDevice)
								_CacheOPID = LocalMaxDevice;
						}
					}).Execute(GetTraitment);

					// Et on recupere le max de notre table de synchro
					GetTraitment.Logs.DoStep("calcul depuis carte de réplication locale");
					// The final cache is the maximum of the three sources, so the next id is above
					// every one seen in any of them.
					var MaxOp = LocalReplicationMap.GetMaxIDForNUR(Environment.NUR);
					if (_CacheOPID < MaxOp)
						_CacheOPID = MaxOp;

					GetTraitment.Logs.Info("Prochain ID d'opération pour ce service : {0}/{1}", Environment.NUR, _CacheOPID + 1);
				}
				finally
				{
					Monitor.Exit(ObjSyncCacheOperationIDAccess);
				}
			}
		}

		RepOA _CachesOA;
		ulong _CacheOPID = 0;
		ulong _CachePKID = 0;

		/// <summary>
		/// A zero counter triggers a reload first. The result packs counter and NUR: with counter 5
		/// after increment and NUR 3, it returns 5 &lt;&lt; 14 + 3 = 81923.
		/// </summary>
		internal ulong GetNewOPID(ProgressTraitment GetTraitment, IDbConnection SqlConnection)
		{
			GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
			try
			{
				if (_CacheOPID <= 0)
					ReInitializeOPIDCache(GetTraitment, SqlConnection);

				_CacheOPID++;
				return (_CacheOPID << 14) + (ulong)Environment.NUR;
			}
			finally
			{
				Monitor.Exit(ObjSyncCacheOperationIDAccess);
			}
		}

		public void ReInitializePKIDCache(ProgressTraitment GetTraitment, IDbConnection SqlConnection)
		{
			using (GetTraitment.Logs.Do("Mise en cache des clés primaires d'opérations..."))
			{
				GetTraitment.Logs.DoStep("attente verrou");
				GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
				try
				{
					GetTraitment.Logs.DoStep("calcul");
					_CachePKID = 0;

					// Unlike op_id, pk_id is a plain sequence over all rows, with no NUR filter.
					var q = $"SELECT COALESCE(MAX(pk_id), 0) FROM operations";
					var rq = (SqlConnection == null)
						? new SQLDirectReader(SqlPool, q)
						: new SQLDirectReader(SqlConnection, q)
						;
					rq.DatasTraitment += (Reader, SqlDataResult) =>
					{
						while (SqlDataResult.DataReader.Read())
						{
							Reader.CancelCheck();
							_CachePKID = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
						}
					};
					rq.Execute(GetTraitment);
				}
				finally
				{
					Monitor.Exit(ObjSyncCacheOperationIDAccess);
				}
			}
		}

		/// <summary>
		/// Zero means not loaded, so it reloads from MAX(pk_id) and then returns max + 1; an empty
		/// table yields 1.
		/// </summary>
		internal ulong GetNewPKID(ProgressTraitment GetTraitment, IDbConnection SqlConnection)
		{
			GetTraitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
			try
			{
				if (_CachePKID <= 0)
					ReInitializePKIDCache(GetTraitment, SqlConnection);

				_CachePKID++;
				return _CachePKID;
			}
			finally
			{
				Monitor.Exit(ObjSyncCacheOperationIDAccess);
			}
		}

		/// <summary>
		/// The environment comes from the subclass; profile values and rights are added only for a
		/// non-empty profile other than "0".
		/// </summary>
		public ContexteReplicateur CreateContext(ProgressTraitment progressTraitment, string noProfil = null)
		{
			var ctx = new ContexteReplicateur(progressTraitment, CreateEnvironment());
			// Ajout des paramètres particuliers de l'utilisateur
			if (noProfil != null && noProfil != "" && noProfil != "0")
			{
				OnInitContextEnv(ctx,
					noProfil,
					out IParamsValues p,
					out IOLicence.Rights r);
				ctx.InjectPR(r, p);
			}
			return ctx;
		}

		public abstract RepEnvironment CreateEnvironment();

		/*=======================================================================================
         * 
         * *               STATS
         * =======================================================================================*/
		private NetworkLayer.Stats.NWStats _NbOperationsSecond = new NetworkLayer.Stats.NWStats();

		/// <summary>
		/// Rate computed by _NbOperationsSecond, which _StatsOperations feeds with one unit per
		/// operation.
		/// </summary>
		public double NbOperationsSecond
		{
			get {
				
				return _NbOperationsSecond.ValuePerSecond; }
		}

		/// <summary>
		/// Also the size of _OAValidities, which is indexed by priority value.
		/// </summary>
		public const int NbPrioritiesHandled = 4;

		internal void _StatsOperations(RenviNex.Replication.Operation Op)
		{
			_NbOperationsSecond.Collect(1);
		}

		/// <summary>
		/// One pending-OA list per handled priority, so _InvalidateOA and ConfimOA can index by
		/// priority without checks.
		/// </summary>
		public ReplicationDaemon(IVNWQuery[] Queries) : base(Queries)
		{
			LocalReplicationMap = new RepMap();
			_OAValidities = new List<ulong>[RenviNex.ReplicationDaemon.NbPrioritiesHandled];
			for (int OACount = 0; OACount < RenviNex.ReplicationDaemon.NbPrioritiesHandled; OACount++)
				_OAValidities[OACount] = new List<ulong>();

		}

		/// <summary>
		/// Zeroing OPID and PKID and nulling the OA cache makes the next GetNewOPID, GetNewPKID or
		/// GetNewOA reload from the database. The pending OA lists are left as they are.
		/// </summary>
		public void ResetCacheOperations(ProgressTraitment Traitment)
		{
			Traitment.CancelableEnterMonitor(ObjSyncCacheOperationIDAccess);
			try
			{
				_CacheOPID = 0;
				_CachePKID = 0;
				_CachesOA = null;
			}
			finally
			{
				Monitor.Exit(ObjSyncCacheOperationIDAccess);
			}
		}
	}
}
