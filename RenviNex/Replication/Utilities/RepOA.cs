/*
 * Holds one OA value per priority slot, four in all, indexed by (Int32)RepPriorities. It converts
 * these values to and from a semicolon-separated text form and a sequence of PriorityOA pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using RepCommon.Constantes;

namespace RenviNex.Replication.Utilities
{
    public struct PriorityOA
    {
        public RepPriorities Priority;
        public UInt64 OA;
    }

    public class RepOA : IEnumerable<PriorityOA>
    {
        private UInt64[] _OAs;
        /// <summary>
        /// Permet de dire quelle est la borne d'activité pour une certaine priorité
        /// </summary>
        /// <param name="Priority">La priorité recherchée</param>
        /// <returns>L'oa</returns>
        public UInt64 this[RepPriorities Priority]
        {
            get { return _OAs[(Int32)Priority]; }
            set { _OAs[(Int32)Priority] = value; }
        }

        /// <summary>
        /// All four slots start at 0.
        /// </summary>
        public RepOA(ReplicationDaemon Daemon)
        {
            _OAs = new UInt64[4];
            for (Int32 i = 0; i < _OAs.Length; i++)
                _OAs[i] = 0;
        }

        /// <summary>
        /// Builds a fresh array of priority/OA pairs on each call, so editing the result does not
        /// change this object.
        /// </summary>
        public PriorityOA[] ConvertToPriorityOAs()
        {
            PriorityOA[] Tbl = new PriorityOA[_OAs.Length];

            for (int i = 0; i < _OAs.Length; i++)
            {
                PriorityOA PriOa = new PriorityOA();
                PriOa.Priority = (RepPriorities)i;
                PriOa.OA = _OAs[i];
                Tbl[i] = PriOa;
            }

            return Tbl;
        }

        /// <summary>
        /// Permet de convertir l'objet OA directement en string
        /// </summary>
        /// <returns>l'OA converti</returns>
        public override String ToString()
        {
            // Each slot is followed by ';', so the values 0, 12, 0, 3 give "0;12;0;3;" including
            // the trailing separator.
            StringBuilder Ret = new StringBuilder();
            for (int i = 0; i < _OAs.Length; i++)
            {
                Ret.Append(_OAs[i]);
                Ret.Append(";");
            }
            return Ret.ToString();
        }

        public static RepOA FromString(ReplicationDaemon Daemon, String Text)
        {
            RepOA oa = new RepOA(Daemon);

            // Parses the ToString form, skipping empty tokens such as the one after the trailing
            // ';', and fills slots in order. Values beyond four are ignored, and missing ones stay
            // 0. Because empty tokens are skipped rather than counted, "0;;5" puts 5 in slot 1.
            String[] OAs = Text.Split(';');
            int i = 0;

            foreach (var txt in OAs)
            {
                if (txt.Length > 0 && i < oa._OAs.Length)
                    oa._OAs[i++] = Convert.ToUInt64(txt);
            }

            return oa;
        }

        public IEnumerator<PriorityOA> GetEnumerator()
        {
            // Enumerates a snapshot from ConvertToPriorityOAs, in slot order.
            return ((IEnumerable<PriorityOA>)ConvertToPriorityOAs()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.ConvertToPriorityOAs().GetEnumerator();
        }
    }
}
