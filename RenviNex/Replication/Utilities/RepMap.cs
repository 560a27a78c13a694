/*
 * Keeps, for each of four priority slots and each NUR, the highest operation ID recorded, and
 * turns that state into text, SQL conditions and comparisons. Operation IDs are packed as (ID <<
 * 14) + NUR; the map stores the ID part only and repacks it when it writes SQL or saves itself.
 * The indexer setter never lowers an entry, which is what lets BuildFromBase layer database maxima
 * over a saved map. Replicator maps are loaded from rep_replicateur, compared with their maximum
 * to rank replicators by lag, and tested against a single operation with Exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using TemplateObjet;
using System.Data;
using RepGestionSQL;
using RepCommon.Constantes;

namespace RenviNex.Replication.Utilities
{
    public class RepMap
    {
        /// <summary>
        /// Snapshot of one replicator row: its number, address, port, map and map date. OpEnRetards
        /// holds one lag counter per priority slot and is filled in by CheckCleanBarrier. Active is
        /// true when propagate is 0; CheckCleanBarrier selects the constant 0 for that column, so
        /// all of its results are Active.
        /// </summary>
        public class CleanBarrierResult
        {
            public readonly String NoRepReplicateur;
            public readonly String URL;
            public readonly RepMap Map;
            public readonly DateTime MapDate;
            public readonly Int32 Port;
            public readonly Boolean Active;
            public readonly UInt64[] OpEnRetards;

            internal CleanBarrierResult(String no_rep, String url, Int32 port, Int32 propagate, RepMap repMap, DateTime repMapPoint)
            {
                NoRepReplicateur = no_rep; URL = url; Port = port; MapDate = repMapPoint; Active = (propagate == 0);
                Map = repMap; MapDate = repMapPoint;
                OpEnRetards = new UInt64[repMap._P_NUR_IDs.Length];
            }
        }

        /// <summary>
        /// One dictionary per priority slot, indexed by (Int32)RepPriorities, mapping each NUR to
        /// its highest recorded ID. The array is the lock object used by the indexer, ToString,
        /// SaveToString, GetMaxIDForNUR and GenerateWhereConditionForPriority.
        /// </summary>
        private Dictionary<Int32, UInt64>[] _P_NUR_IDs;
        /// <summary>
        /// Permet de connaître l'opid ou les ops sont à jour pour une priorité et un NUR donné
        /// </summary>
        /// <param name="P">La priorité</param>
        /// <param name="NUR">Le NUR</param>
        /// <returns>L'identifiant de l'op</returns>
        public UInt64 this[RepPriorities P, Int32 NUR]
        {
            // Setting never lowers an entry: with 7 stored, assigning 5 keeps 7 and assigning 9
            // stores 9. An unknown NUR is added with the given value.
            set
            {
                lock (_P_NUR_IDs)
                {
                    Dictionary<Int32, UInt64> Nurs = _P_NUR_IDs[(Int32)P];
                    if (Nurs.ContainsKey(NUR))
                    {
                        if (Nurs[NUR] < value)
                            Nurs[NUR] = value;
                    }
                    else
                        Nurs.Add(NUR, value);
                }
            }
            // A NUR never recorded for this priority reads as 0, which is why MinimumOf yields 0
            // for a NUR that any one of its maps lacks.
            get
            {
                UInt64 ID;
                lock (_P_NUR_IDs)
                {
                    Dictionary<Int32, UInt64> Nurs = _P_NUR_IDs[(Int32)P];
                    if (Nurs.ContainsKey(NUR))
                        ID = Nurs[NUR];
                    else
                        ID = 0;

                    return ID;
                }
            }
        }


        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        public RepMap()
        {
            // Four slots, one per priority index used by the indexer; each starts empty.
            _P_NUR_IDs = new Dictionary<Int32, UInt64>[4];

            for (Int32 p = 0; p < _P_NUR_IDs.Length; p++)
            {
                _P_NUR_IDs[p] = new Dictionary<Int32, UInt64>();
            }
        }

        /// <summary>
        /// Permet d'afficher la Map sous format de chaine de caractère
        /// </summary>
        public override String ToString()
        {
            // Produces a display form: each slot is labelled with the first two letters of its
            // priority description in upper case, followed by NUR/ID pairs, with slots separated
            // by "| ". This is not the format CreateFromString parses; SaveToString gives the
            // round-trip form.
            lock (_P_NUR_IDs)
            {
                StringBuilder Ret = new StringBuilder();

                for (Int32 p = 0; p < _P_NUR_IDs.Length; p++)
                {
                    if (Ret.Length > 0)
                        Ret.Append("| ");

                    Ret.Append(EnumDescription.ReturnDescription((RepPriorities)p).Substring(0, 2).ToUpper());
                    Ret.Append(" : ");

                    foreach (KeyValuePair<Int32, UInt64> NurId in _P_NUR_IDs[p])
                    {
                        Ret.Append(NurId.Key);
                        Ret.Append('/');
                        Ret.Append(NurId.Value);
                        Ret.Append(' ');
                    }
                }

                return Ret.ToString();
            }
        }

        /// <summary>
        /// Writes each slot as its index and a space, followed by each entry repacked as (ID
        /// &lt;&lt; 14) + NUR, with slots joined by '|'. Example: slot 0 holding NUR 3 at ID 5
        /// gives 81923, so the whole map reads "0 81923 |1 |2 |3 ".
        /// </summary>
        public String SaveToString()
        {
            lock (_P_NUR_IDs)
            {
                StringBuilder Ret = new StringBuilder();

                for (Int32 p = 0; p < _P_NUR_IDs.Length; p++)
                {
                    if (Ret.Length > 0)
                        Ret.Append('|');

                    Ret.Append(p);
                    Ret.Append(' ');

                    foreach (KeyValuePair<Int32, UInt64> NurId in _P_NUR_IDs[p])
                    {
                        UInt64 SqlField = (NurId.Value << 14) + (UInt64)NurId.Key;
                        Ret.Append(SqlField);
                        Ret.Append(' ');
                    }
                }

                return Ret.ToString();
            }
        }

        /// <summary>
        /// Permet de prendre le minimum des maps passées en paramètres
        /// </summary>
        /// <param name="Maps">Tableau des maps desquelles on doit exfiltrer le minimum</param>
        /// <returns>La map minimale</returns>
        public static RepMap MinimumOf(params RepMap[] Maps)
        {
            // Casts the array so both overloads share one implementation.
            return MinimumOf((IEnumerable<RepMap>)Maps);
        }

        /// <summary>
        /// First gathers every NUR found in any slot of any non-null map. Then, for each NUR and
        /// each RepPriorities value, it writes the smallest value the maps report. Because a
        /// missing entry reads as 0, {NUR 3: 8} with {NUR 3: 5} gives 5, but {NUR 3: 8} with an
        /// empty map gives 0. Maps is enumerated several times, so it has to be re-enumerable. When
        /// there are no non-null maps, the result is empty.
        /// </summary>
        public static RepMap MinimumOf(IEnumerable<RepMap> Maps)
        {

            RepMap MinimumMap = new RepMap();
            Dictionary<Int32, Int32> NURS = new Dictionary<Int32, Int32>();

            foreach (RepMap Map in Maps)
            {
                if (Map == null)
                    continue;

                foreach (Dictionary<Int32, UInt64> Nurs in Map._P_NUR_IDs)
                    foreach (Int32 Nur in Nurs.Keys)
                        if (!NURS.ContainsKey(Nur))
                            NURS.Add(Nur, 0);
            }

            foreach (Int32 Nur in NURS.Keys)
            {
                foreach (RepPriorities Prio in Enum.GetValues(typeof(RepPriorities)))
                {
                    UInt64 MinId = UInt64.MaxValue;

                    foreach (RepMap Map in Maps)
                    {
                        if (Map == null)
                            continue;

                        UInt64 Id = Map[Prio, Nur];
                        if (Id < MinId)
                            MinId = Id;
                    }

                    MinimumMap[Prio, Nur] = MinId;
                }
            }

            return MinimumMap;
        }

        public static RepMap MaximumOf(params RepMap[] Maps)
        {
            return MaximumOf((IEnumerable<RepMap>)Maps);
        }

        /// <summary>
        /// Uses the same NUR gathering as MinimumOf but keeps the largest value, starting from 0,
        /// so absent entries never win: {NUR 3: 8} with an empty map gives 8.
        /// </summary>
        public static RepMap MaximumOf(IEnumerable<RepMap> Maps)
        {
            RepMap MaximumMap = new RepMap();
            Dictionary<Int32, Int32> NURS = new Dictionary<Int32, Int32>();

            foreach (RepMap Map in Maps)
            {
                if (Map == null)
                    continue;

                foreach (Dictionary<Int32, UInt64> Nurs in Map._P_NUR_IDs)
                    foreach (Int32 Nur in Nurs.Keys)
                        if (!NURS.ContainsKey(Nur))
                            NURS.Add(Nur, 0);
            }

            foreach (Int32 Nur in NURS.Keys)
            {
                foreach (RepPriorities Prio in Enum.GetValues(typeof(RepPriorities)))
                {
                    UInt64 MaxId = 0;

                    foreach (RepMap Map in Maps)
                    {
                        if (Map == null)
                            continue;

                        UInt64 Id = Map[Prio, Nur];
                        if (Id > MaxId)
                            MaxId = Id;
                    }

                    MaximumMap[Prio, Nur] = MaxId;
                }
            }

            return MaximumMap;
        }
        /// <summary>
        /// Renvoi une requete pour l'efface complexe de la base.
        /// </summary>
        /// <returns>La requete</returns>
        public String GetCleanQuery()
        {
            // Builds a WHERE fragment for flag-0 operations whose ID is at or below this map's
            // entry for their priority and NUR. Each priority clause opens with the literal false,
            // and each NUR test is appended after " OR ", so a slot with no entries becomes
            // (false) and matches nothing. With slot 0 holding NUR 3 at 5, the clause reads
            // (priority = 0 AND (false OR ((op_id & 16383) = 3 AND (op_id >> 14) <= 5))).
            StringBuilder Query = new StringBuilder();
            Boolean First = true;

            Query.Append("flag = 0 AND ( ");

            foreach (RepPriorities Prio in Enum.GetValues(typeof(RepPriorities)))
            {
                if (First)
                    First = false;
                else
                    Query.Append(" OR ");

                Query.Append("(priority = ");
                Query.Append((Int32)Prio);
                Query.Append(" AND (false");

                Boolean FirstNur = false;
                foreach (KeyValuePair<Int32, UInt64> Nur in _P_NUR_IDs[(Int32)Prio])
                {
                    if (FirstNur)
                        FirstNur = false;
                    else
                        Query.Append(" OR ");

                    Query.AppendFormat("((op_id & {0}) = {2} AND (op_id >> {1}) <= {3})",
                        16383, 14, Nur.Key, Nur.Value);
                }

                Query.Append("))");
            }

            Query.Append(" )");

            return Query.ToString();
        }

        /// <summary>
        /// Utilisé pour re-créer une map à partir d'un extrait de chaine (via la fonction SaveToString)
        /// </summary>
        /// <param name="Txt">La chaine d'origine</param>
        /// <returns>La map correspondante</returns>
        public static RepMap CreateFromString(String Txt)
        {
            // Reverses SaveToString by splitting on '|' and then on spaces. The first non-empty
            // token of a segment is the slot index; every later token is a packed value that
            // OpIdUtils splits into NUR and ID, so "0 81923 " sets slot 0, NUR 3 to 5. Empty
            // segments are skipped, and a non-numeric token makes Convert throw.
            RepMap NewMap = new RepMap();

            String[] NurPrioTable = Txt.Split('|');

            // Pour chaque couple 'Nur' 'OpID'
            foreach (String Nurs in NurPrioTable)
            {
                if (Nurs != "")
                {
                    int prioindex = -1;
                    String[] NurPrioArray = Nurs.Split(' ');
                    foreach (String NurOpID in NurPrioArray)
                    {
                        if (NurOpID != "")
                        {
                            if (prioindex < 0)
                                prioindex = Convert.ToInt32(NurOpID);
                            else
                            {
                                UInt64 Sql = Convert.ToUInt64(NurOpID);
                                NewMap[(RepPriorities)prioindex, OpIdUtils.NUR(Sql)] = OpIdUtils.ID(Sql);
                            }
                        }
                    }
                }
            }

            return NewMap;
        }

        /// <summary>
        /// Permet de connaitre le dernier opid pour un nur
        /// </summary>
        /// <param name="NUR">Le nur pour lequel on souhaite le dernier opid</param>
        /// <returns>le dernier opid</returns>
        public UInt64 GetMaxIDForNUR(Int32 NUR)
        {
            // Returns the highest ID recorded for the NUR across all four slots, or 0 when no slot
            // has it.
            UInt64 Id = 0;
            lock (_P_NUR_IDs)
            {
                foreach (Dictionary<Int32, UInt64> Nurs in _P_NUR_IDs)
                {
                    if (Nurs.ContainsKey(NUR) && Nurs[NUR] > Id)
                        Id = Nurs[NUR];
                }

            }
            return Id;
        }

        /// <summary>
        /// Permet de savoir le plus ancien operation qui est encore dans la base local.
        /// </summary>
        /// <returns>l'opid et la priorité de l'opération, ou PriorityOPID.Empty si aucune.</returns>
        public static PriorityOPID GetOldestOperation(ContexteMetier ctx, Int32 NUR = -1)
        {
            // Takes the earliest row by date_insert, optionally restricted to one NUR through the
            // low 14 bits of op_id; a negative NUR applies no filter. With no matching row, the
            // result stays PriorityOPID.Empty.
            PriorityOPID opid = PriorityOPID.Empty;

            String Query = "SELECT op_id, priority FROM operations";
            if (NUR >= 0)
                Query += String.Format(" WHERE op_id&16383 = {0}", NUR); ;
            Query += " ORDER BY date_insert ASC LIMIT 1";

            SQLDirectReader r = new SQLDirectReader(ctx.Pool, Query);
            r.OnData((Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    opid.OpId = (UInt64)SqlDataResult.DataReader.GetInt64(0);
                    opid.Priority = (RepPriorities)SqlDataResult.DataReader.GetInt16(1);
                }
            });
            r.Execute(ctx.ProgressTraitment);


            return opid;
        }

        /// <summary>
        /// Same query as GetOldestOperation but ordered by date_insert descending, so it returns
        /// the most recently inserted operation.
        /// </summary>
        public static PriorityOPID GetLatestOperation(ContexteMetier ctx, Int32 NUR = -1)
        {
            PriorityOPID opid = PriorityOPID.Empty;

            String Query = "SELECT op_id, priority FROM operations";
            if (NUR >= 0)
                Query += String.Format(" WHERE op_id&16383 = {0}", NUR); ;
            Query += " ORDER BY date_insert DESC LIMIT 1";

            SQLDirectReader r = new SQLDirectReader(ctx.Pool, Query);
            r.OnData((Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    opid.OpId = (UInt64)SqlDataResult.DataReader.GetInt64(0);
                    opid.Priority = (RepPriorities)SqlDataResult.DataReader.GetInt16(1);
                }
            });
            r.Execute(ctx.ProgressTraitment);


            return opid;
        }

        /// <summary>
        /// Charge les maps des réplicateurs hors quarantaine, calcule leur retard et les trie du plus en retard au moins en retard.
        /// </summary>
        /// <param name="checkTraitment">Le traitement appelant</param>
        /// <param name="sqlConnection">La connexion à la base</param>
        /// <returns>Les réplicateurs triés</returns>
        public static RepMap.CleanBarrierResult[] CheckCleanBarrier(ProgressTraitment checkTraitment, IDbConnection sqlConnection)
        {
            // Reads every replicator with quarantaine = 0 and parses its map_point with
            // CreateFromString. The maps are also kept in a parallel list for MaximumOf.
            List<CleanBarrierResult> PreLoading = new List<CleanBarrierResult>();
            List<RepMap> Maps = new List<RepMap>();

            new SQLDirectReader(sqlConnection, "SELECT no_rep_replicateur, url, port, 0, map_point, map_point_date FROM rep_replicateur WHERE quarantaine = 0")
            .OnData((r, res) =>
            {
                while (res.DataReader.Read())
                {
                    var crt = new CleanBarrierResult(
                          res.DataReader.GetString(0)
                        , res.DataReader.GetString(1)
                        , res.DataReader.GetInt32(2)
                        , res.DataReader.GetInt32(3)
                        , RepMap.CreateFromString(res.DataReader.GetString(4))
                        , res.DataReader.GetDateTime(5));

                    PreLoading.Add(crt);
                    Maps.Add(crt.Map);


                }
            }).Execute(checkTraitment); ;

            // Lag per slot is the sum, over the NURs present in a replicator's map, of the maximum
            // map's ID minus its own. For example, a maximum of 10 and its own value of 7 for slot
            // 0, NUR 3 adds 3 to OpEnRetards[0]. The maximum includes this map, so the difference
            // is never negative; NURs missing from its map add nothing.
            RepMap maxMap = RepMap.MaximumOf(Maps);
            foreach (var crt in PreLoading)
            {
                for (Int32 i = 0; i < maxMap._P_NUR_IDs.Length; i++)
                    foreach (int nur in crt.Map._P_NUR_IDs[i].Keys)
                    {
                        crt.OpEnRetards[i] += (maxMap[(RepPriorities)i, nur] - crt.Map[(RepPriorities)i, nur]);
                    }
            }

            // Sorts by the total of the lag counters in descending order, so the replicator
            // furthest behind comes first. List.Sort is not stable, so equal totals have no
            // defined order.
            PreLoading.Sort((a, b) =>
            {
                UInt64 oaa = 0, oab = 0;
                for (Int32 i = 0; i < a.OpEnRetards.Length; i++) oaa += a.OpEnRetards[i];
                for (Int32 i = 0; i < b.OpEnRetards.Length; i++) oab += b.OpEnRetards[i];

                if (oaa == oab) return 0;
                if (oaa < oab) return 1;
                return -1;
            });

            return PreLoading.ToArray();
        }

        /// <summary>
        /// Returns the replicators whose map has not reached the operation according to Exists; an
        /// empty result means every listed map already covers it.
        /// </summary>
        public static CleanBarrierResult[] CheckCleanBarrierForAnOp(IEnumerable<CleanBarrierResult> preLoading, PriorityOPID op)
        {
            List<CleanBarrierResult> failed = new List<CleanBarrierResult>();
            foreach(var C in preLoading)
            {
                if (!C.Map.Exists(op.Priority, op.OpId))
                    failed.Add(C);
            }
            return failed.ToArray();
        }

        /// <summary>
        /// Starts from the map saved as the pool's LocMap internal value, then raises each
        /// priority/NUR entry to the highest ID found in the operations table. Because the setter
        /// only raises, each entry ends as the larger of the saved value and the table value: saved
        /// 12 with a table maximum of 9 keeps 12.
        /// </summary>
        public static RepMap BuildFromBase(ProgressTraitment LoadTraitment, SqlConnectionsPool Pool, IDbConnection SqlConnection)
        {
            RepMap newMap = RepMap.CreateFromString(Pool.GetInternalDataValue(LoadTraitment, SqlConnection, SqlConnectionsPool.InternalDataTypes.LocMap));

            SQLDirectReader r = new SQLDirectReader(SqlConnection, String.Format("SELECT priority, (op_id & {0}), MAX(op_id) >> {1} FROM operations GROUP BY priority, (op_id & {0})",
                16383, 14));

            r.OnData(
                (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        RepPriorities prio = (RepPriorities)SqlDataResult.DataReader.GetInt32(0);
                        Int32 nur = SqlDataResult.DataReader.GetInt32(1);
                        UInt64 opid = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(2));

                        newMap[prio, nur] = opid;
                    }
                });

            r.Execute(LoadTraitment);

            return newMap;
        }

        /// <summary>
        /// Collects the smallest ID per priority and NUR from the operations table into an empty
        /// map, through the daemon's pool when no connection is passed. Each group yields one row,
        /// so the raise-only setter stores exactly that minimum.
        /// </summary>
        public static RepMap kkBuildMinMapFromBase(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon, IDbConnection SqlConnection)
        {
            RepMap newMap = new RepMap();

            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT priority, (op_id & {0}), MIN(op_id >> {1}) FROM operations GROUP BY priority, (op_id & {0})", 
                16383, 14);

            SQLDirectReader r;
            if (SqlConnection == null)
                r = new SQLDirectReader(Daemon.SqlPool, sql.ToString());
            else
                r = new SQLDirectReader(SqlConnection, sql.ToString());

            r.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        RepPriorities prio = (RepPriorities)SqlDataResult.DataReader.GetInt32(0);
                        Int32 nur = SqlDataResult.DataReader.GetInt32(1);
                        UInt64 opid = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(2));

                        newMap[prio, nur] = opid;

                    }
                };

            r.Execute(LoadTraitment);
            return newMap;
        }

        /// <summary>
        /// An operation counts as reached when its ID is at or below the map's entry for its
        /// priority and NUR. With an entry of 5 for NUR 3, op_id 81923 (ID 5) gives true and 98307
        /// (ID 6) gives false. An unknown NUR reads as 0, so only ID 0 passes for it.
        /// </summary>
        public Boolean Exists(RepPriorities Priority, UInt64 OpId)
        {
            Int32 nur = (Int32)(OpId & 16383);
            UInt64 idopmap = OpId >> 14;
            UInt64 opid = this[Priority, nur];

            if (idopmap <= opid)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Permet de générer un son de 'where'
        /// </summary>
        public bool GenerateWhereConditionForPriority(RepMap DistantMap, StringBuilder ConditionOut, RepPriorities Priority)
        {

            // For each NUR where this map is ahead of DistantMap in the given priority, appends a
            // test selecting op_ids of that NUR beyond the distant ID. The bound is (distant + 1)
            // << 14 with zero NUR bits; since the mask fixes the NUR, op_id >= bound means ID >
            // distant. A distant ID of 5 gives 98304, which excludes 81923 and admits 98307. Tests
            // are joined by OR inside one outer parenthesis, closed after the loop. When no NUR is
            // ahead, nothing is appended and false is returned.
            Boolean IsNeeded = false;
            lock (_P_NUR_IDs)
            {
                Dictionary<Int32, UInt64> LocalDic = _P_NUR_IDs[(Int32)Priority];

                if (LocalDic.Count > 0)
                {
                    Boolean FirstNUR = true;
                    foreach (KeyValuePair<Int32, UInt64> LocalNUR in LocalDic)
                    {
                        UInt64 distant_id = DistantMap[Priority, LocalNUR.Key];
                        if (LocalNUR.Value > distant_id)
                        {
                            if (FirstNUR)
                            {
                                FirstNUR = false;
                                ConditionOut.Append("((");
                            }
                            else
                                ConditionOut.Append("OR (");
                            ConditionOut.Append("(op_id & ");
                            ConditionOut.Append(16383);
                            ConditionOut.Append(") = ");
                            ConditionOut.Append(LocalNUR.Key);
                            ConditionOut.Append(" AND op_id >= ");
                            ConditionOut.Append(((distant_id + 1UL) << 14));
                            ConditionOut.Append(") ");
                            IsNeeded = true;
                        }
                    }
                }
            }

            if (IsNeeded)
                ConditionOut.Append(")");

            return IsNeeded;
        }
    }

}
