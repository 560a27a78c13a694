/*
 * Rewrites local numbers inside XML stored in a field value before it goes to SQL. A static
 * registry maps tag names to handlers, and the static constructor registers "filters". SafeValue
 * parses the value, sends each matching element to its handler and writes the result back. The
 * "filters" handler rebuilds a filter component and swaps each key for its local number. Those
 * numbers come from a per-instance map, read once from the mappage table on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Xml;
using logger;
using LoadResources;
using RepCommon;
using RenviNex.Item;
using RenviNex.Replication;
using RepGestionSQL;
using RenviNex.Replicateur;
using Filters;
using Filters.Extractor;
using System.Linq;


namespace RenviNex.Replication
{

    [Serializable]
	public class RefXMLField : Field
	{

        /// <summary>
        /// Gets the matched element's outer XML and returns XML whose content between the first
        /// '&gt;' and the last '&lt;' replaces that element's children.
        /// </summary>
        public delegate String SearchHandler(RefXMLField Field,RepEnvironment Environment, IDbConnection SqlConnection, String BaliseContains);

        /// <summary>
        /// Builds table -&gt; (XML number -&gt; local number) from every row of mappage; a read
        /// error is rethrown as UEG_Exception carrying the query text.
        /// </summary>
        private void LoadMappageTable(RepEnvironment Environment, IDbConnection SqlConnection)
		{
			Environment.Logs.Log(LogLevel.INFORMATION, "Chargement de la table de mappage pour résolution RefXMLField");

			IDbCommand cmd = SqlConnection.CreateCommand();
			cmd.CommandText = "SELECT nomtable, vno_interne, rno_interne FROM mappage";
			
			IDataReader reader = null;

			try
			{
				reader = new DataZalvaren(cmd.ExecuteReader());
				_Mappage = new Dictionary<String, Dictionary<String, String>>();
				while (reader.Read())
				{
					String Table = reader.GetString(0);
					if (!_Mappage.ContainsKey(Table))
						_Mappage.Add(Table, new Dictionary<String, String>());

					Dictionary<String, String> TableValues = _Mappage[Table];
					String XmlNo = reader.GetString(1);
					// When a table and XML number repeat, the last row read wins.
					if(!TableValues.ContainsKey(XmlNo))
						TableValues.Add(XmlNo, reader.GetString(2));
                    else
                        TableValues[XmlNo] = reader.GetString(2);
                }
            }
			catch(Exception ex)
			{
				throw new UEG_Exception(ex, 0x01000003,new string[]{cmd.CommandText});
			}
			finally
			{
				if (reader != null)
					reader.Close();
				reader = null;
			}
		}

		public Boolean TableHasMappage(RepEnvironment Environment, IDbConnection SqlConnection, String Table)
		{
			if (_Mappage == null)
				LoadMappageTable(Environment, SqlConnection);

			return _Mappage.ContainsKey(Table);
		}

		/// <summary>
		/// Unmapped tables or numbers come back unchanged; with a row ("client","12","345"), "12"
		/// gives "345" and "13" gives "13".
		/// </summary>
		public String GetLocalNo(RepEnvironment Environment, IDbConnection SqlConnection, String Table, String XmlNo)
		{
			if (_Mappage == null)
				LoadMappageTable(Environment, SqlConnection);

			if (!_Mappage.ContainsKey(Table))
				return XmlNo;

			if (!_Mappage[Table].ContainsKey(XmlNo))
				return XmlNo;

			return _Mappage[Table][XmlNo];
		}

		/// <summary>
		/// Tag names must be unique; a second registration of the same tag throws.
		/// </summary>
		public static void Register(String Balise, SearchHandler Handler)
		{
			String balise = Balise;
			if (_LocateXMLField.ContainsKey(balise))
				throw new Exception(LoadPack.StringFormat("La balise {0} est déjà enregistré pour un traitement RefXMLField !", Balise));

			_LocateXMLField.Add(balise, Handler);
		}

		static Dictionary<String, SearchHandler> _LocateXMLField;
		static RefXMLField()
		{
			_LocateXMLField = new Dictionary<String, SearchHandler>();
			Register("filters", DoFiltersMappage);
		}

		/// <summary>
		/// Stays null until TableHasMappage or GetLocalNo first needs it, so the query runs at most
		/// once per field instance.
		/// </summary>
		private Dictionary<String, Dictionary<String, String>> _Mappage = null;

		public RefXMLField()
		{
		}

		public RefXMLField(string champ, string value)
            : base(champ, value)
		{
		}

        /// <summary>
        /// Null and "%nil%" never count; the tag is looked for both raw and entity-escaped
        /// ("&amp;lt;").
        /// </summary>
        private Boolean HasXmlFieldCXMLMap()
		{
			if (Value != null && Value != "%nil%")
			{
				foreach (String balise in _LocateXMLField.Keys)
				{
					return Value.Contains("<" + balise + " ") ||
						   Value.Contains("<" + balise + ">") ||
						   Value.Contains("&lt;" + balise + " ") ||
						   Value.Contains("&lt;" + balise + "&gt;");
				}
			}
			return false;
		}

		/// <summary>
		/// If the value does not parse as XML it is left as is; Value is replaced only when at
		/// least one handler ran, and base.SafeValue always gets the final text.
		/// </summary>
		public override string SafeValue(RepEnvironment Environment, IDbConnection SqlConnection, Boolean Affectation)
		{
		    if (HasXmlFieldCXMLMap())
		    {
		        if (Value != null && Value != "" && Value != "%nil%")
		        {
		            var xdocument = new XmlDocument();
		            try
                    {
                        xdocument.LoadXml(Value);
                    }
		            catch
		            {
		                xdocument = null;
		            }

		            if (xdocument != null)
		            {
                        var NumberOfEdit = 0;

		                foreach (KeyValuePair<string, SearchHandler> pair in _LocateXMLField)
		                {
		                    // A "quarantine" entry, if registered, is never run here.
		                    if (pair.Key == "quarantine")
		                        continue;

		                    var Balise = "<" + pair.Key + " ";
		                    var Balise2 = "<" + pair.Key + ">";
                            var Balise3 = "&lt;" + pair.Key + " ";

		                    if (Value.Contains(Balise) || Value.Contains(Balise2) || Value.Contains(Balise3) || Value.Contains($"&lt;{pair.Key}&gt;"))
                            {
                                ReplaceXmlNode(Environment, SqlConnection, pair.Key, pair.Value, xdocument);
		                        NumberOfEdit += 1;
		                    }
		                }

		                if (NumberOfEdit > 0)
		                    Value = xdocument.OuterXml;
		            }
		        }
            }
			
			return base.SafeValue(Environment, SqlConnection, Affectation);
		}

		private void ReplaceXmlNode(RepEnvironment Environment, IDbConnection SqlConnection, String BaliseName, SearchHandler Handler, XmlNode node)
		{
			if (node.LocalName == BaliseName)
			{
				String resolve = Handler.Invoke(this,Environment, SqlConnection, node.OuterXml);
				// For "<filters a=\"1\"><x/></filters>" the text between the first '>' and the
				// last '<' is "<x/>"; for "<filters/>" the last '<' comes before the first '>', so
				// the children stay as they are.
				int indexbegin = resolve.IndexOf('>');
				int indexend = resolve.LastIndexOf('<');
				if (indexbegin < 0 || indexend < 0)
					throw new Exception(LoadPack.Translate("Erreur de format XML !"));
				if (indexend > indexbegin)
					node.InnerXml = resolve.Substring(indexbegin + 1, indexend - indexbegin - 1);
			}
			else if (node.HasChildNodes)
			{
				foreach (XmlNode chnode in node.ChildNodes)
				{
					ReplaceXmlNode(Environment, SqlConnection, BaliseName, Handler, chnode);
				}
			}
			else
			{
				// A leaf whose text holds unescaped tag markup is parsed as its own document,
				// rewritten the same way and stored back as text; a parse failure leaves it
				// untouched.
				String val = node.InnerText;
				if (val.Contains("<" + BaliseName + " ") || val.Contains("<" + BaliseName + ">"))
				{
					try
					{
						XmlDocument document = new XmlDocument();
						document.LoadXml(val);
						ReplaceXmlNode(Environment, SqlConnection, BaliseName, Handler, document);
						node.InnerText = document.OuterXml;
					}
					catch
					{ }
				}
			}
		}

		/// <summary>
		/// Only filters whose category names a mappage table that has rows are remapped.
		/// </summary>
		private static void DoFiltersMappage(RefXMLField Field, RepEnvironment Environment, IDbConnection SqlConnection, FilterComponent Filter)
		{
			foreach (KeyValuePair<string, Filters.Extractor.Filter> kp in Filter.RAWFilter)
			{
				Filters.Extractor.Filter fdata = kp.Value;

				String table = "";
				if (Filter.Contains(kp.Key))
					table = Filter[kp.Key].Category.ExtractInfos.MappageTable;

				if (table != "" && Field.TableHasMappage(Environment, SqlConnection, table))
				{
					Dictionary<String, String> ValuesReplacements = new Dictionary<string, string>();
					foreach (KeyValuePair<string, Filters.Extractor.Filter.FilterMode> item in fdata.Datas)
					{
						String key = Field.GetLocalNo(Environment, SqlConnection, table, item.Key);
						// A key is not moved if its local number already exists, so no entry is
						// overwritten.
						if (item.Key != key && !fdata.Datas.ContainsKey(key))
							ValuesReplacements.Add(item.Key, key);
					}

                    // Renames are gathered first and applied afterwards, so each move keeps the
                    // old key's mode under the new key.
                    foreach (var replacement in ValuesReplacements)
                    {
                        fdata.Datas.AddOrUpdate(replacement.Value, fdata.Datas[replacement.Key], (ki, o) => fdata.Datas[replacement.Key]);
                        fdata.Datas.TryRemove(replacement.Key, out var _);
                    }
				}
			}
		}


        /// <summary>
        /// The component shares the caller's connection; the top-level filters and each
        /// sub-component are remapped before the XML is read back.
        /// </summary>
        private static String DoFiltersMappage(RefXMLField Field, RepEnvironment Environment, IDbConnection SqlConnection, String BaliseContains)
		{
			FilterComponent filter = new UserFilterComponent(new SqlDirectConnection(Environment.Daemon.SqlPool, SqlConnection),Environment.UserParams, "");

			filter.ControlInterphace = false;
			filter.ActiveHaving = true;
			filter.RegisterAllFilters();
			filter.XMLFilter = BaliseContains;
			DoFiltersMappage(Field, Environment, SqlConnection, filter);

			foreach (FilterComponent filtercompo2 in filter.GetFilterComponentsList())
				DoFiltersMappage(Field, Environment, SqlConnection, filtercompo2);

			filter.Invalidate();

			// Anything before "<filters" is dropped; without that tag the whole text is returned.
			int index = filter.XMLFilter.IndexOf("<filters");
			if(index<0)
				return filter.XMLFilter;
			return filter.XMLFilter.Substring(index);
		}
	}
}
