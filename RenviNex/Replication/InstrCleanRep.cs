/*
 * Carries a replication map as a string and, when written, purges the operations table up to it.
 * The map is merged with the daemon's LocalOldOpsReplicationMap through RepMap.MaximumOf, the
 * merged map replaces the daemon's, and its clean query drives the DELETE. Child instructions are
 * written next. Whenever the map is non-empty, a queue-stats refresh is queued to run after
 * commit, even if the write throws.
 */
using System;
using RenviNex.Replication.Utilities;
using RepGestionSQL;
using RepGestionSQL.SqlConsult;
using TemplateObjet;
using System.Threading;

namespace RenviNex.Replication
{
	[Serializable()]
	public class InstrCleanRep : InstructionDelete
	{
		protected String _RepMap = "";
		public String CleanRepMap
		{
			get { return this._RepMap; }
			set { this._RepMap = value; }
		}
		public InstrCleanRep() { }
		public InstrCleanRep(String CleanRepMap)
		{
			this._RepMap = CleanRepMap;
		}
		public InstrCleanRep(RepMap CleanRepMap)
		{
			this._RepMap = CleanRepMap.SaveToString();
		}

		/// <summary>
		/// Returns true only when AutoObject.StaticCompareTo reports 0 for the two instructions.
		/// </summary>
		public override bool CompareTo(Instruction Instr)
		{
			int c = AutoObject.StaticCompareTo(this, Instr);
			if (c == 0) return true;
			return false;
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			try
			{
				this._InitEnvironement(Operation);
				if (this._RepMap != null && this._RepMap != "")
				{
					RepMap old = RepMap.CreateFromString(this._RepMap);
					RepMap newm = RepMap.MaximumOf(old, this._Operation._Environment.Daemon.LocalOldOpsReplicationMap);

					// The received string is stored here, not the merged map.
					this._Operation._Environment.Daemon.SqlPool.SetInternalDataValue(this._Operation._OperationProgressTraitment, this._Operation._SqlConnection, SqlConnectionsPool.InternalDataTypes.SavedRepButtomMap, this._RepMap);

					this._Operation._Environment.Daemon.LocalOldOpsReplicationMap = newm;
					SQLDirectReader sqldr = new SQLDirectReader(this._Operation._SqlConnection, "DELETE FROM operations WHERE " + newm.GetCleanQuery());
					sqldr.Execute(this._Operation._OperationProgressTraitment);
				}

				this.TypeInstruction = RepCommon.TypeInstruction.Memoire;

                if (this.Instructions.Count != 0)
                {
                    foreach (Instruction instruction in this.Instructions)
                    {
						instruction._WriteSql(Operation, Version, NoReturns);	
                    }
                }
            }
			finally
			{
				if (this._RepMap != null && this._RepMap != "")
				{
					this._Operation._EspaceOperation.CallsAfterCommit.Add(new EspaceOperation.DelegateToCall(new ThreadStart(this._Operation._Environment.Daemon.RefreshQueueStats)));
				}
			}
		}
	}
}
