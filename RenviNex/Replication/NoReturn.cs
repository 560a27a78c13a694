/*
 * Records one internal number returned for a table. The name is stored lowercased so it matches
 * lookups in NoReturns, which lowercase their argument.
 */
using System;
using System.Xml.Serialization;

namespace RenviNex.Replication
{
    [Serializable]
	public class NoReturn
	{
		public enum GenreInstruction { Unknown, Insert, Delete, Update };
		[XmlAttribute("No")]
		public long No_Interne;

		[XmlAttribute("Tb")]
		public string NomTable = "";

		public object Tag;
		
		public NoReturn()
		{
		}

		public NoReturn(Instruction Instr, string NomTable)
		{
			this.NomTable = NomTable.ToLower();
		}
	}
}
