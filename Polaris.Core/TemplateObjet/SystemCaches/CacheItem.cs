/*
 * Holds one row of a system table read from a data reader: every column by name, plus the row
 * number taken from the column that each subclass names.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TemplateObjet.SystemCaches
{
    // Ligne d'une table système gardée en cache : son numéro et ses colonnes.
    public abstract class CacheItem
    {
        public long No;
        public readonly Dictionary<string, object> Valeurs = new Dictionary<string, object>();

        protected abstract string ColonneNo { get; }

        /// <summary>
        /// Stores each column under its reader name, with DBNull turned into null, then reads
        /// ColonneNo: a reader without that column throws KeyNotFoundException, and a null value
        /// gives 0 through Convert.ToInt64. Columns from an earlier load stay in Valeurs because
        /// the dictionary is not cleared.
        /// </summary>
        public void LoadFromDbReader(IDataReader Reader)
        {
            for (int i = 0; i < Reader.FieldCount; i++)
                Valeurs[Reader.GetName(i)] = Reader.IsDBNull(i) ? null : Reader.GetValue(i);
            No = Convert.ToInt64(Valeurs[ColonneNo]);
        }
    }

    public class Magasin : CacheItem { protected override string ColonneNo => "no_magasin"; }
    public class Societe : CacheItem { protected override string ColonneNo => "no_societe"; }
    public class Monnaie : CacheItem { protected override string ColonneNo => "no_monnaie"; }
    public class Pays : CacheItem { protected override string ColonneNo => "no_pays"; }
    public class Profil : CacheItem { protected override string ColonneNo => "no_profil"; }
    public class Collection : CacheItem { protected override string ColonneNo => "no_collection"; }
}
