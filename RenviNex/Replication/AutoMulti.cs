/*
 * Computes the next value of a column whose low 14 bits hold the instruction's NUR and whose
 * higher bits count up in steps of 16384. The first value per table, NUR and licence comes from
 * the SQL lookup registered in CalCul; later ones come from a static cache.
 */
using System;
using RepCommon;
using TemplateObjet;
using logger;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RenviNex.Replication
{
    [Serializable]
    public class AutoMulti : AutoCalCul
    {
        public AutoMulti()
            : base(true)
        {

        }

        public AutoMulti(string ChampAutoCalcul)
            : this()
        {
            _ChampAutoCalcul = ChampAutoCalcul;
        }

        /// <summary>
        /// Only rows whose low bits equal NUR count. With none, the result is 16384 + NUR (16389
        /// for NUR 5); otherwise it is the highest upper part plus 16384 + NUR, so 16389 becomes
        /// 32773.
        /// </summary>
        protected internal override void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
        {
            //16384 - 2^14
            SetSQLAutoCalcul(
                string.Format("SELECT CASE WHEN max({2} & ~{0}) + {3} is null THEN {1} ELSE max({2} & ~{0})+ {1} END FROM {4} WHERE ({2} & {0} = {3})",
                    0b00111111_11111111L, 0b01000000_00000000L + InstructionInsert.NUR,
                    _ChampAutoCalcul, InstructionInsert.NUR, InstructionInsert.Table), InstructionInsert.Table);

            base.CalCul(InstructionInsert, NoReturns, espaceOperation);
        }

        static readonly object ObjSync = new object();
        static Dictionary<string, Int64> _MaxMulti = new Dictionary<string, Int64>();

        protected override string CalculChampAuto(InstructionInsert InstructionInsert)
        {
            lock (ObjSync)
            {
                string Key = InstructionInsert.Table + "-" + InstructionInsert.NUR + "-" + InstructionInsert._Operation._Environment.Daemon.Licence.LicenceID;

                if (!_MaxMulti.ContainsKey(Key))
                {
                    string MaxTrouve = base.CalculChampAuto(InstructionInsert);
                    _MaxMulti.Add(Key, Convert.ToInt64(MaxTrouve));
                    return MaxTrouve;
                }
                else
                {
                    // Later calls add 16384 to the cached value, keeping NUR in the low bits
                    // without querying.
                    Int64 v = 16384 + _MaxMulti[Key];
                    _MaxMulti[Key] = v;
                    return v.ToString();
                }
            }
        }

        public static void ClearBuffer()
        {
            lock (ObjSync)
            {
                _MaxMulti.Clear();
            }
        }
    }
}
