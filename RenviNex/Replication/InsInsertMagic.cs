/*
 * An insert instruction that resolves magic fields and runs automatic calculations before
 * inserting. In Post mode it resolves magic fields, lets each AutoCalCul work against NoReturns
 * and the operation space, resolves again if any calculation ran, and then executes the insert. In
 * Replica mode it hands off to WriteSqlReplicateur. In both modes it then switches to Replica,
 * writes its child instructions and adds its NoReturn last.
 */
using System;
using logger;
using System.Xml.Serialization;
using RepCommon;
using RenviNex;

namespace RenviNex.Replication
{
	[Serializable]
	public class InsInsertMagic : InstructionInsert
	{
		public InsInsertMagic()
		{
		}

		/// <summary>
		/// Constructeur pour instruction de création de tuple
		/// </summary>
		public InsInsertMagic(string table, Field[] fields)
			: base(table,fields)
		{
		}

		public InsInsertMagic(string table, Fields fields)
			: base(table, fields)
		{
		}

		public InsInsertMagic(string table, Field[] fields, params AutoCalCul[] AutoCalCul)
			: base(table, fields, AutoCalCul)
		{
		}

		public InsInsertMagic(string table, Fields fields, params AutoCalCul[] AutoCalCul)
			: base(table, fields, AutoCalCul)
		{
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{

			_InitEnvironement(Operation);
			NoReturn NoRetour = new NoReturn(this, Table);

			if (TypeInstruction == TypeInstruction.Replica)
			{
				WriteSqlReplicateur();
			}
			else
			{
				// GetUpdateMagicField is called with true before the calculations, and again with
				// false only when at least one AutoCalCul is registered.
				GetUpdateMagicField(Operation, true, null, false);
				if (_AutoCalCuls.Count > 0)
				{
					foreach (AutoCalCul autoCal in _AutoCalCuls)
					{
						autoCal.CalCul(this, NoReturns, Operation._EspaceOperation);
					}
					GetUpdateMagicField(Operation, false, null);
				}
				_Execute();
			}
			// Set before the children are written, so a later write of this instruction takes the
			// replica path.
			TypeInstruction = TypeInstruction.Replica;
			if (Instructions.Count != 0)
				foreach (Instruction instruction in Instructions)
				{
					instruction._WriteSql(Operation, Version, NoReturns);
				}
			NoReturns.Add(NoRetour);
		}
	}
}
