/*
 * A field that renders itself as SQL text through its own SafeValue. Null or %nil% gives null,
 * %now% gives now(), and anything else gives a quoted string with single quotes doubled. With
 * Condition set, each form becomes a comparison: O'Neil gives = 'O''Neil', and null gives " is
 * null".
 */
using System;
using System.Data;

namespace RenviNex.Replication
{
	[Serializable()]
	public class NumField : Field
	{
		public NumField() : base(){}
		/// <summary>
		/// Unlike the other constructors, this one sets the name and value directly and lowercases
		/// the name itself.
		/// </summary>
		public NumField(string champ, string Value) { this.Champ = champ.ToLower(); this.Value = Value; }
		public NumField(string champ, Int32 Value) : base(champ, Value) { }
		public NumField(string champ, Int64 Value) : base(champ, Value) { }
		public NumField(string champ, decimal Value) : base(champ, Value) { }
		public NumField(string champ, double Value) : base(champ, Value) { }
		public NumField(string champ, DateTime Value) : base(champ, Value) { }
		public NumField(string champ, bool Value) : base(champ, Value) { }

		public override string SafeValue(RepEnvironment Environment, IDbConnection SqlConnection, bool Condition)
		{
			if (this.Value == null || this.Value == "%nil%")
			{
				if (Condition)
				{
					return " is null";
				}
				else
				{
					return "null";
				}
			}
			else if (this.Value == "%now%")
			{
				if (Condition)
				{
					return "= now()";
				}
				else
				{
					return "now()";
				}
			}
			else
			{
				if (Condition)
				{
					return String.Format("= '{0}'", this.Value.Replace("'", "''"));
				}
				else
				{
					return String.Format("'{0}'", this.Value.Replace("'", "''"));
				}
			}
		}
	}
}
