/*
 * A field for relative updates that writes an assignment of the form champ = champ <Action> value.
 * The current column is wrapped in COALESCE when a fallback is given. Action defaults to + and
 * Coalesce to empty, and the DefaultValue attributes let XmlSerializer leave out the A and S
 * attributes when they hold those defaults.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Xml.Serialization;

namespace RenviNex.Replication
{
	[Serializable]
	public class UField : Field
	{
		[DefaultValueAttribute("+"), XmlAttribute("A")]
		public String Action = "+";
		[DefaultValueAttribute(""), XmlAttribute("S")]
		public String Coalesce = "";

		public UField() : base() { }
		public UField(String champ, String value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public static UField FieldToLower(String champ, String value, String Action = "+", String Coalesce = "")
		{
			return new UField(champ, value.ToLower(), Action, Coalesce);
		}
		public UField(String champ, Int32 value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public UField(String champ, Int64 value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public UField(String champ, decimal value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public UField(String champ, double value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public UField(String champ, DateTime value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}
		public UField(String champ, bool value, String Action = "+", String Coalesce = "") : base(champ, value)
		{
			this.Action = Action;
			this.Coalesce = Coalesce;
		}

		/// <summary>
		/// With Champ stock, Action + and Coalesce 0, the buffer gets "stock = COALESCE(stock, 0) +
		/// " followed by the value from the string SafeValue overload. Coalesce is copied in as raw
		/// SQL. That overload is always called with Condition false, whatever is passed in.
		/// </summary>
		public override void SafeValue(StringBuilder buffer, RepEnvironment Environment, IDbConnection SqlConnection, Boolean Condition)
		{
			buffer.Append(this.Champ);
			buffer.Append(" = ");
			if (this.Coalesce != "")
			{
				buffer.Append("COALESCE(");
				buffer.Append(this.Champ);
				buffer.AppendFormat(", {0})", Coalesce);
			}
			else
			{
				buffer.Append(this.Champ);
			}
			buffer.Append(" ");
			buffer.Append(this.Action);
			buffer.Append(" ");
			buffer.Append(this.SafeValue(Environment, SqlConnection, false));
		}
	}
}
