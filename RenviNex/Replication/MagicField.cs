/*
 * A field tagged with a 32-bit magic ID that links it to a value registered in the operation's
 * magic map. Constructors without an ID draw a new one from MagicNumber.CreateMagic. The
 * parameterless constructor leaves MagicID at 0, which the magic-map lookup treats as none. Tag is
 * excluded from XML serialization.
 */
using System;
using RepGestionSQL;
using RepCommon;
using logger;
using System.Xml.Serialization;

namespace RenviNex.Replication
{
	[Serializable()]
	public class MagicField : Field
	{
		public UInt32 MagicID = 0;
		[XmlIgnoreAttribute()]
		public object Tag = null;

		public MagicField() : base() { }
		public MagicField(string champ, string value) : this(champ, value, MagicNumber.CreateMagic()) { }
		public MagicField(string champ, Int64 value) : this(champ, value.ToString(), MagicNumber.CreateMagic()) { }
		public MagicField(string champ, string value, UInt32 MagicID) : base(champ, value) { this.MagicID = MagicID; }
		public MagicField(string champ, Int64? value, UInt32 MagicID) : base(champ, value) { this.MagicID = MagicID; }
		public MagicField(string champ) : this(champ, "", MagicNumber.CreateMagic()) { }

		public MagicField(string champ, string value, MagicNumber MagicNumber) : base(champ, value) { this.MagicID = MagicNumber.Magic; }
		public MagicField(string champ, Int64? value, MagicNumber MagicNumber) : base(champ, value) { this.MagicID = MagicNumber.Magic; }

		public MagicNumber GetMagicNumber()
		{
			return MagicNumber.CreateMagic(this.MagicID);
		}
	}
}
