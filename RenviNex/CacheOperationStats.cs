/*
 * Collects statistics on the operations queue table into a fresh instance. A first query counts
 * all rows and, with a bitwise test on flag, those marked Failed; a second asks PostgreSQL for the
 * table's total disk size, indexes and TOAST included. Each query's callback writes its fields as
 * rows are read.
 */
using System;
using System.Data;
using RepCommon;
using RepGestionSQL;

namespace RenviNex {
    public class CacheOperationStats {
        /// <summary>
        /// Size in bytes, stored as a double but read from a 64-bit result.
        /// </summary>
        public double Size;
        public int Nb;
        public int NbErr;

        public static CacheOperationStats RefreshQueueStats(ReplicationDaemon ParentDaemon,
            TemplateObjet.ProgressTraitment InterrogationTraitment, IDbConnection SqlConnection)
        {
            var newCache = new CacheOperationStats();
            using (InterrogationTraitment.Logs.Do("Collection statistiques sur la queue des travaux...")) {
                // Errors from either query are swallowed, so the caller always gets an instance,
                // with unset fields left at zero.
                try {
                    var countReader = new SQLDirectReader(SqlConnection,
                            "SELECT COUNT(*), SUM(CASE WHEN (flag&" + Convert.ToInt32(OperationFlag.Failed) +
                            ") <> 0 THEN 1 ELSE 0 END) FROM operations");
                    countReader.DatasTraitment += (Reader, SqlDataResult) => {
                        while (SqlDataResult.DataReader.Read()) {
                            newCache.Nb = SqlDataResult.DataReader.GetInt32(0);
                            // SUM yields NULL on an empty table, hence the fallback to 0.
                            newCache.NbErr = SqlDataResult.DataReader.IsDBNull(1) ? 0 : SqlDataResult.DataReader.GetInt32(1);
                        }
                    };
                    countReader.ContextReturnData = null;
                    countReader.Execute(InterrogationTraitment);
                    // récupérer la taille réelle de la table
                    var sizeReader = new SQLDirectReader(SqlConnection, "SELECT pg_total_relation_size('operations')");
                    sizeReader.DatasTraitment += (Reader, SqlDataResult) => {
                        while (SqlDataResult.DataReader.Read()) {
                            newCache.Size = SqlDataResult.DataReader.GetInt64(0);
                        }
                    };
                    sizeReader.Execute(InterrogationTraitment);
                } catch { } 
            }

            return newCache;
        }
    }
}
