/*
 * Makes a text field's value unique, ignoring case, within one column of a table: it queries the
 * database for each candidate value and adds a numbered suffix until no row matches.
 */
using System;
using System.Xml.Serialization;
using RepCommon;
using TemplateObjet;
using logger;
using RepGestionSQL;
using System.Data;

namespace RenviNex.Replication
{
	[Serializable()]
	public class AutoIncrementStringField : Field
	{
		public AutoIncrementStringField()
			: base()
		{
		}
		public AutoIncrementStringField(string champ, string value)
			: base(champ, value)
		{
		}

		public void AssureUnicity(ProgressTraitment AssureTraitment, IDbConnection SqlConnection, String table)
		{
			// Candidates run Caisse, Caisse (2), Caisse (3) and so on, because the suffix is added
			// only from i = 2. The loop has no upper bound and ends only when a count is zero.
			for (int i = 1; ; i++)
			{
				String valuechanged;
				if (i > 1)
				{
					valuechanged = this.Value + String.Format(" ({0})", i);
				}
				else
				{
					valuechanged = this.Value;
				}

				int count = 0;
				SQLDirectReader _sqldirectreader = new SQLDirectReader(SqlConnection, String.Format("SELECT count({0}) FROM {1} WHERE LOWER({0}) = LOWER('{2}')", this.Champ, table, (valuechanged ?? "").Replace("'", "''")));
				_sqldirectreader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
				{
					while (SqlDataResult.DataReader.Read())
					{
						count = SqlDataResult.DataReader.GetInt32(0);
					}
				};
				_sqldirectreader.Execute(AssureTraitment);
				if (count <= 0)
				{
					this.Value = valuechanged;
					break;
				}
			}
		}
	}
}
