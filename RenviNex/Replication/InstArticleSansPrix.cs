/*
 * A subclass of InstArticle that adds no behaviour of its own. Its constructors pass on to
 * InstArticle, and the three-string one builds the no_critmod, no_magasin and no_libtaille fields
 * in that order.
 */
using logger;
using TemplateObjet;
using TemplateObjet.API;
using RepCommon;

namespace RenviNex.Replication
{
	public class InstArticleSansPrix : InstArticle
	{
		public InstArticleSansPrix()
		{
		}

		public InstArticleSansPrix(Field[] fields)
			: base( fields)
		{
		}

		public InstArticleSansPrix(Fields fields)
			: base(fields)
		{
		}

		public InstArticleSansPrix(string[] Keys, Field[] fields)
			: base(Keys, fields)
		{
		}

		public InstArticleSansPrix(string[] Keys, Fields fields)
			: base(Keys, fields)
		{
		}
		public InstArticleSansPrix(string No_CritMod, string No_Magasin, string No_LibTaille)
			: base(new Field[]{ new Field("no_critmod", No_CritMod), new Field("no_magasin", No_Magasin), new Field("no_libtaille", No_LibTaille)})
		{
		}
	}
}
