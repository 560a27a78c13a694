/*
 * Runs a plug-in named by its type name. The type is loaded case-insensitively and created, and it
 * must implement IInstructionPlugin, otherwise 0x1000094 is thrown. Each instruction returned by
 * Run is written in order. On success the plug-in's ULogInfo is stored as XML in a "ULogInfo"
 * NoReturn whose No_Interne is 1. Any failure while running is wrapped in 0x1000095 with the
 * plug-in's traitement name.
 */
using System;
using System.Collections.Generic;
using TemplateObjet.API;
using TemplateObjet;
using RenviNex;
using RepCommon;
using logger;

namespace RenviNex.Replication
{
	/// <summary>
	/// Est un Plugin pour toutes les instructions
	/// </summary>
	public class InstructionTache : Instruction
	{
		public List<string> Tables
		{
			get { return _Tables; }
		}
		public string PlugIn
		{
			get { return _PlugIn; }
			set { _PlugIn = value; }
		}
		public object[] Args
		{
			get { return _Args; }
			set { _Args = value; }
		}

		private string _PlugIn = "";
		private object[] _Args;
		private List<string> _Tables = new List<string>();

		public InstructionTache()
		{
		}

		public InstructionTache(string Plugin, params object[] Args)
		{
			_PlugIn = Plugin;
			_Args = Args;
		}

		public InstructionTache(string Plugin, string[] Tables, params object[] Args)
			: this(Plugin, Args)
		{
			InitialisationTable(Tables);
		}

		/// <summary>
		/// The first table becomes _Table and the rest are kept in Tables. For example,
		/// {"a","b","c"} gives _Table "a" and Tables ["b","c"]. An empty array throws, and repeated
		/// calls append.
		/// </summary>
		public void InitialisationTable(params string[] Tables)
		{
			this._Table = Tables[0];
			foreach (string Table in Tables)
				this._Tables.Add(Table);
			_Tables.RemoveAt(0);
		}

		/// <summary>
		/// A task has no SQL of its own. All of its SQL comes from the instructions the plug-in
		/// returns.
		/// </summary>
		protected internal override string _SqlQuery()
		{
			throw new NotSupportedException();
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			NoReturn NoRetour = new NoReturn(this, "ULogInfo");
			NoRetour.Tag = null;
			// Type.GetType(name, false, true) returns null instead of throwing and ignores case.
			// Activator.CreateInstance needs a public parameterless constructor.
			Type t = Type.GetType(_PlugIn, false, true);
			if (t == null)
				throw new UEG_Exception(0x1000094);
			IInstructionPlugin PlugInObject = Activator.CreateInstance(t) as IInstructionPlugin;
			if (PlugInObject == null)
				throw new UEG_Exception(0x1000094);
			try
			{
				foreach (Instruction inst in PlugInObject.Run(Operation, this, _Args))
				{
					inst._WriteSql(Operation, Version, NoReturns);
				}
				NoRetour.Tag = PlugInObject.ULogInfo.ToXml();
				NoRetour.No_Interne = 1;
			}
			catch (Exception ex)
			{
				throw new UEG_Exception(ex, 0x1000095, PlugInObject.GetTraitmentName());
			}
			// Added only on success, after the NoReturns of every plug-in instruction.
			NoReturns.Add(NoRetour);
		}
	}
}
