/*
 * Tracks generated operations and decodes the packed operation IDs used throughout replication,
 * where the low 14 bits hold the NUR and the higher bits hold an ID. GenedOps carries one
 * generated operation's priority, keys and way, with OA starting at 0. OpIdUtils splits, compares
 * and formats these packed values. It also checks them against the operations table and, when no
 * row exists there, falls back to the daemon's map of old operations.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Globalization;
using System.Data;
using RepGestionSQL;
using RepCommon;
using RepCommon.Converter;
using TemplateObjet;
using TemplateObjet.API;

using static LoadResources.LoadPack;
using RepCommon.Constantes;

namespace RenviNex.Replication.Utilities
{
    #region Op id Manager

    public class GenedOps
    {
        public UInt64 PKID;
        public UInt64 OPID;
        public UInt64 OA;
        public RepPriorities Priority;
        public RepJob.OperationWay OpWay;

        public GenedOps(RepPriorities Priority, UInt64 PKID, UInt64 OPID, RepJob.OperationWay OpWay)
        {
            this.Priority = Priority;
            this.PKID = PKID;
            this.OPID = OPID;
            this.OA = 0;
            this.OpWay = OpWay;
        }
    }

    public static class OpIdUtils
    {
        /// <summary>
        /// Keeps the low 14 bits (mask 16383): OpId 81923, which is (5 &lt;&lt; 14) + 3, gives NUR
        /// 3.
        /// </summary>
        public static Int32 NUR(this UInt64 OpId)
        {
            return (Int32)(OpId & 16383);
        }

        /// <summary>
        /// Keeps the remaining high bits: 81923 gives ID 5.
        /// </summary>
        public static UInt64 ID(this UInt64 OpId)
        {
            return OpId >> 14;
        }

        /// <summary>
        /// Orders by ID only, so values that differ only in NUR compare equal: 81923 and 81929 (NUR
        /// 3 and NUR 9, both ID 5) give 0.
        /// </summary>
        public static Int32 Compare(UInt64 OpId1, UInt64 OpId2)
        {
            UInt64 id1 = OpId1 >> 14, id2 = OpId2 >> 14;
            if (id1 > id2) return 1; else if (id1 < id2) return -1; else return 0;
        }

        /// <summary>
        /// Prints NUR/ID, so 81923 prints 3/5; the value 0 prints the translated n/a text instead.
        /// </summary>
        public static String Format(UInt64 OpId)
        {
            if (OpId != 0UL)
                return String.Format("{0}/{1}", OpId & 16383, OpId >> 14);
            else
                return LoadResources.LoadPack.Translate("n/a");
        }

        public static Boolean InBaseExists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, IDbConnection SqlConnection
            , RepPriorities Priority, UInt64 OpId)
        {
            OperationFlag FlagOp;
            return InBaseExists(CheckTraitment, parentDaemon, SqlConnection, Priority, OpId, out FlagOp);
        }

        /// <summary>
        /// Counts the rows carrying this op_id and sums their flag column. If any row is found, the
        /// method returns true with that sum as FlagOp, or 0 when the sum is NULL.
        /// </summary>
        public static Boolean InBaseExists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, IDbConnection SqlConnection
            , RepPriorities Priority, UInt64 OpId, out OperationFlag FlagOp)
        {
            Int32 nbOp = 0;
            OperationFlag flag = 0;
            SQLDirectReader sqr = new SQLDirectReader(SqlConnection, "SELECT COUNT(*), SUM(flag) FROM operations WHERE op_id = " + Convert.ToString(OpId, CultureInfo.InvariantCulture));
            sqr.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        nbOp = SqlDataResult.DataReader.GetInt32(0);
                        if (!SqlDataResult.DataReader.IsDBNull(1))
                            flag = (OperationFlag)SqlDataResult.DataReader.GetInt32(1);
                    }
                };

            sqr.Execute(CheckTraitment);
            if (nbOp > 0)
            {
                FlagOp = flag;
                return true;
            }

            FlagOp = 0;

            // With no row, the operation still counts as existing when its ID is strictly below
            // the old-operations map entry for its priority and NUR: with an entry of 5, ID 4
            // gives true and ID 5 gives false. FlagOp is 0 in this case.
            RepMap OldOps = parentDaemon.LocalOldOpsReplicationMap;
            if ((OpId >> 14) < OldOps[Priority, (Int32)(OpId & 16383)])
                return true;

            return false;
        }

        /// <summary>
        /// Permet de charger les opid des opérations répondant à une condition.
        /// </summary>
        /// <param name="Condition">La condition SQL, vide pour toutes les opérations</param>
        /// <returns>Un tableau de UInt64 correspondant aux opid</returns>
        public static UInt64[] GetFromBase(ProgressTraitment Traitment, ISqlConnectionsPool SqlPool, IDbConnection SqlLink, String Condition)
        {
            List<UInt64> operations = new List<ulong>();

            StringBuilder Query = new StringBuilder();
            Query.Append("SELECT op_id FROM operations");
            // Condition is appended verbatim after WHERE; an empty string selects every operation.
            if (Condition != "")
            {
                Query.Append(" WHERE ");
                Query.Append(Condition);
            }

            SQLDirectReader sqr;
            // When SqlLink is null, the reader is built on SqlPool instead of a given connection.
            if (SqlLink == null)
                sqr = new SQLDirectReader(SqlPool, Query.ToString());
            else
                sqr = new SQLDirectReader(SqlLink, Query.ToString());

            sqr.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();
                        operations.Add(Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0)));
                    }
                };

            sqr.Execute(Traitment);
            return operations.ToArray();
        }

    }
    #endregion
}
