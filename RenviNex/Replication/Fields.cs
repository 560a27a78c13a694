/*
 * Adds lookups by column name over a field collection, plus a helper that adds one field per
 * neutral culture for a localized value. Each lookup trims and lowercases the name before
 * searching. An empty collection, a missing field, a null value or an exception from the lookup
 * gives "" (or null in ValeurChampNull).
 */
using System;
using RepCommon;
using LoadResources;
using RepGestionSQL;
using TemplateObjet;
using RepGestionSQL.SqlConsult;
using System.Data;

namespace RenviNex.Replication
{
	[Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(UField))]
	[System.Xml.Serialization.XmlInclude(typeof(RefXMLField))]
	[System.Xml.Serialization.XmlInclude(typeof(AutoIncrementStringField))]
	[System.Xml.Serialization.XmlInclude(typeof(MagicField))]
	[System.Xml.Serialization.XmlInclude(typeof(NumField))]
    public class Fields : TChamps<Field>
	{
		public String ValeurChamp(string champ)
		{
			if (this._ListeH.Count == 0)
			{
				return "";
			}
			champ = champ.Trim().ToLower();
			try
			{
				if (this.ReturnObject(champ) == null || this.ReturnObject(champ).Value == null)
				{
					return "";
				}
				else
				{
					return this.ReturnObject(champ).Value;
				}
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the field's own value when it is not empty. When that value is empty or null and
		/// the field is a MagicField whose non-zero ID is registered in the operation's _DicMagic,
		/// it returns the registered Valeur instead.
		/// </summary>
		public String ValeurChampWithMagicMap(RenviNex.Replication.Operation op, string champ)
		{
			if (this._ListeH.Count == 0)
			{
				return "";
			}
			champ = champ.Trim().ToLower();
			try
			{
				Field f = this.ReturnObject(champ);
				if (f == null)
				{
					return "";
				}

				if (f.Value != null && f.Value != "")
				{
					return f.Value;
				}

				MagicField mf = f as MagicField;
				if (mf != null && mf.MagicID != 0 && op._EspaceOperation._DicMagic.ContainsKey(mf.MagicID))
				{
					return op._EspaceOperation._DicMagic[mf.MagicID].Valeur;
				}

				return "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the field as rendered by its own SafeValue override, so a NumField gives a
		/// quoted literal or null. Condition is passed through unchanged.
		/// </summary>
		public String SafeValueChamp(string champ, RepEnvironment Environment, IDbConnection SqlConnection, Boolean Condition)
		{
			if (this._ListeH.Count == 0)
			{
				return "";
			}
			champ = champ.Trim().ToLower();
			try
			{
				if (this.ReturnObject(champ) == null || this.ReturnObject(champ).Value == null)
				{
					return "";
				}
				else
				{
					return this.ReturnObject(champ).SafeValue(Environment, SqlConnection, Condition);
				}
			}
			catch
			{ 
				return "";
			}
		}

		public String ValeurChampNull(string champ)
		{
			if (this._ListeH.Count == 0)
			{
				return null;
			}
			champ = champ.Trim().ToLower();
			try
			{
				if (this.ReturnObject(champ) == null || this.ReturnObject(champ).Value == null)
				{
					return null;
				}
				else
				{
					return this.ReturnObject(champ).Value;
				}
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// French keeps the base column name. Every other neutral culture gets its name from
		/// StringSQL.LangTransformField, and each field takes that culture's text from Value.
		/// </summary>
		public void AddLocalisableField(String SqlField, LocalizableString Value)
		{
			foreach (var culture in LoadPack.NeutralCultures)
			{
				String sql = SqlField;
				if (culture.TwoLetterISOLanguageName != "fr")
				{
					sql = StringSQL.LangTransformField(culture, SqlField);
				}
				this.Add(new Field(sql, Value[culture]));
			}
		}
	}
}
