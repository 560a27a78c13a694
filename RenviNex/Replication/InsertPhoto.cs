/*
 * Writes a photo row through the base insert. On a TLR context it then adds an empty data field,
 * which changes only the instruction's fields and not the SQL just run.
 */
using RepCommon;

namespace RenviNex.Replication
{
	public class InsertPhoto : InstInsertToUpdateMagic
	{
		public InsertPhoto() : base() { }
		public InsertPhoto(Fields fields) : base("photo", fields) { }

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			base._WriteSql(Operation, Version, NoReturns);
			if (GetContexteMetier(Operation).IsTLR)
			{
				this.Fields.Add(new Field("data", ""));
			}
		}
	}
}
