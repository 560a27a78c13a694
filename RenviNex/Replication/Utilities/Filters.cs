/*
 * Loads and compares the store filter of a replicator: its job type and, when store filtering is
 * on, the sorted list of stores it covers. Load reads the replicator row and parses its XML
 * configuration. It then gathers the stores of the replicator's store group and adds its own
 * store. The resulting list is kept as an array for IsSameAs, rendered as JSON text by
 * MagasinsToJson, and held as an SQL bigint array expression in SqlArrayMagasins.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TemplateObjet.API;
using TemplateObjet;

using Npgsql;

using System.Data;
using System.Globalization;
using RepGestionSQL;

using RepCommon;
using RepClient.Utilitaires;
using LoadResources;
using RepCommon.Constantes;

namespace RenviNex.Replication.Utilities
{
    public class ReplicationFiltersConfig
    {
        public String[] Magasins;
        public JobTypes JobType;
        /// <summary>
        /// Load sets this only when the filter ends with at least one store; a Load that ends with
        /// Magasins null leaves it as it was.
        /// </summary>
        public String SqlArrayMagasins = "";

        public ReplicationFiltersConfig()
        {
        }

        /// <summary>
        /// Two filters are equal when their job types match and either both store lists are null or
        /// both hold the same stores in the same order; one null list and one non-null list differ.
        /// The positional comparison relies on Load having sorted both lists.
        /// </summary>
        public Boolean IsSameAs(ReplicationFiltersConfig OtherGroup)
        {
            if (JobType != OtherGroup.JobType)
                return false;

            if (Magasins == null && OtherGroup.Magasins == null)
                return true;

            if (Magasins != null && OtherGroup.Magasins != null && Magasins.Length == OtherGroup.Magasins.Length)
            {
                for (Int32 i = 0; i < Magasins.Length; i++)
                    if (Magasins[i] != OtherGroup.Magasins[i])
                        return false;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Null gives the text null, an empty array gives "[ ]", and {"12", "7"} gives [ "12",
        /// "7"]. The opening bracket is inserted only after the items have been joined.
        /// </summary>
        public String MagasinsToJson()
        {
            StringBuilder Ret = new StringBuilder();
            if (Magasins != null)
            {
                foreach (String Mag in Magasins)
                {
                    if (Ret.Length > 0)
                        Ret.Append(", ");
                    Ret.AppendFormat("\"{0}\"", Mag);
                }

                Ret.Insert(0, "[ ");
                Ret.Append("]");
            }
            else
                Ret.Append("null");

            return Ret.ToString();
        }

        /// <summary>
        /// Permet de charger le groupe de filtre auquel appartient le réplicateur
        /// </summary>
        /// <param name="loadTraitment">Le traitement appelant</param>
        /// <param name="SqlConnection">La connexion à la base</param>
        /// <param name="NoReplicateur">Le numéro du réplicateur</param>
        public void Load(ProgressTraitment loadTraitment, IDbConnection SqlConnection, String NoReplicateur)
        {
            String no_groupe_magasins = "";
            String no_magasin = "";
            RepRemoteConfig Configuration = null;

            // The replicator number goes through ToSqlNumber, so only an integer's text is placed
            // into the query.
            String Query = "SELECT no_magasin, no_groupe_magasins, repconf FROM rep_replicateur WHERE no_rep_replicateur = " + ToSqlNumber(NoReplicateur);
            SQLDirectReader r = new SQLDirectReader(SqlConnection, Query);
            r.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    // Only the first row is read. When no row exists, ArgumentException is thrown
                    // before Configuration is used.
                    if (SqlDataResult.DataReader.Read())
                    {
                        Configuration = SerializableXml<RepRemoteConfig>.LoadFromXML(SqlDataResult.DataReader.GetString(2));
                        no_magasin = SqlDataResult.DataReader.GetString(0);
                        no_groupe_magasins = SqlDataResult.DataReader.GetString(1);
                    }
                    else
                        throw new ArgumentException("Réplicateur inconnu !");
                };

            r.Execute(loadTraitment);

            JobType = Configuration.JobType;
            // With store filtering off, Magasins is null and the group lookup is skipped.
            if (!Configuration.RepFiltreMagasin)
            {
                Magasins = null;
                return;
            }

            List<String> magasinsGroupes = new List<string>();
            if (no_groupe_magasins != null && no_groupe_magasins != "")
            {
                Query = "SELECT mg.no_magasin FROM magasin_groupe mg LEFT JOIN groupe_magasins gm ON (mg.no_groupe_magasins=gm.no_groupe_magasins) ";
                Query += String.Format("WHERE gm.no_groupe_magasins={0} ORDER BY mg.no_magasin", ToSqlNumber(no_groupe_magasins));

                new SQLDirectReader(SqlConnection, Query)
                .OnData((Reader, SqlDataResult) =>
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            String mag = SqlDataResult.DataReader.GetString(0);
                            // Duplicates are dropped here, and again when the replicator's own
                            // store is added below.
                            if (!magasinsGroupes.Contains(mag)) magasinsGroupes.Add(mag);
                        }
                    })
                .Execute(loadTraitment);

            }            

            if (no_magasin != null && no_magasin != "" && !magasinsGroupes.Contains(no_magasin))
                magasinsGroupes.Add(no_magasin);

            // A replicator with neither a group store nor its own store also ends with Magasins
            // null, the same result as filtering off.
            if (magasinsGroupes.Count < 1)
            {
                Magasins = null;
                return ;
            }

            // Sorting gives the same order for the same set of stores, which the positional
            // comparison in IsSameAs depends on.
            magasinsGroupes.Sort();
            Magasins = magasinsGroupes.ToArray();
            SqlArrayMagasins = "ARRAY[" + StringSQL.GenerationIN(Magasins) + "] :: bigint[]";
        }

        /// <summary>
        /// Round-trips the text through Int64 with the invariant culture; text that is not an
        /// integer throws FormatException or OverflowException.
        /// </summary>
        private static String ToSqlNumber(String Value)
        {
            return Convert.ToInt64(Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }


    }
}
