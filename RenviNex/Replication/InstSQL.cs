/*
 * Wraps a raw SQL string as an instruction. The query text is returned unchanged. When written, it
 * is run once after the environment is set up, and the instruction is then marked as a complement.
 */
using System;
using System.Xml.Serialization;

using RepCommon;

namespace RenviNex.Replication
{
	/// <summary>
	/// Instruction SQL brute.
	/// </summary>
	public class InstSQL : Instruction
	{
		private string _SQL;

		/// <summary>
		/// SQL brute.
		/// </summary>
		public string SQL 
		{
			get
			{
				return this._SQL;
			}
			set
			{
				_SQL=value;
			}
		}

		public InstSQL()
		{
		}

		public InstSQL(string SQL)
		{
			this._SQL=SQL;
		}

		protected internal override string _SqlQuery()
		{
			return this._SQL;
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			
			_Execute(_SqlQuery());
			TypeInstruction=TypeInstruction.Complement;
		}
	}
}
