/*
 * Small value types that pair a replication priority with operation numbers. PriorityOPID converts
 * to and from the text "priority-OpId" and also has a short display format.
 */
using System;
using System.Text;
using RepCommon.Constantes;
using TemplateObjet;

namespace RenviNex.Replication.Utilities
{
    public struct PriorityOAOPID
    {
        public RepPriorities Priority;
        public ulong OA;
        public ulong OpId;
        public PriorityOAOPID(RepPriorities Priority, ulong OPID, ulong OA)
        {
            this.Priority = Priority;
            this.OpId = OPID;
            this.OA = OA;
        }
    }

    public struct PriorityOPID
    {
        public RepPriorities Priority;
        public ulong OpId;
        public static PriorityOPID Empty {
            get
            {
                // Priority keeps its default value and OpId is 0.
                return new PriorityOPID() { OpId = 0 };
            }
        }

        public override string ToString()
        {
            StringBuilder SB = new StringBuilder();
            // Priority is written as its integer value. For example, priority 2 with OpId 123
            // gives "2-123", which the string constructor parses back.
            SB.Append((int)Priority);
            SB.Append('-');
            SB.Append(OpId);
            return SB.ToString();
        }
        public string HumanFormat()
        {
            StringBuilder SB = new StringBuilder();
            // Takes the first two characters of the priority's description in upper case. A
            // description shorter than two characters makes Substring throw.
            SB.Append(EnumDescription.ReturnDescription(Priority).Substring(0, 2).ToUpper());
            SB.Append(":");
            SB.Append(OpId.NUR());
            SB.Append("/");
            SB.Append(OpId.ID());
            return SB.ToString();
        }
        public PriorityOPID(string Txt)
        {
            // Pieces after the second one are ignored. Non-numeric pieces make Convert throw a
            // FormatException.
            string[] Items = Txt.Split('-');
            if (Items.Length < 2)
            {
                throw new ArgumentException(LoadResources.LoadPack.Translate("Paramètre inattendu !"), "PriorityOPID");
            }

            Priority = (RepPriorities)Convert.ToInt32(Items[0]);
            OpId = Convert.ToUInt64(Items[1]);
        }
        public PriorityOPID(RepPriorities Priority, ulong OpId)
        {
            this.Priority = Priority;
            this.OpId = OpId;
        }
    }
}
