/*
 * Runs an update of one row by internal number without the existence and unique-field checks of
 * InstructionUpdate. On a TLR daemon it then queues a follow-up update, and it runs the child
 * instructions in order.
 */
using System;
using System.Xml.Serialization;
using RepCommon;

namespace RenviNex.Replication
{
    public class InstUpdateNoInterne : InstructionUpdate
    {
        public InstUpdateNoInterne()
        { 

        }

        public InstUpdateNoInterne(string table, Field[] fields, string Numero) :
            base(table, fields, Numero)
        {
        }

        public InstUpdateNoInterne(string table, Fields fields, string Numero) :
            base(table, fields, Numero)
        {
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn NoRetour = new NoReturn(this, _Table);

            // The internal-number field is added before _ChangeNumeroKey runs, and _Numero is read
            // back afterwards, so it holds whatever value that call left in the field.
            Fields.Add(new Field(ChampInterne(), _Numero));
            _ChangeNumeroKey();
            _Numero = Fields.ValeurChamp(ChampInterne());

            _Execute();

            if (_Operation._Environment.Daemon.IsTLR && TypeInstruction == TypeInstruction.Replicateur && MAJUpdate)
            {
                Fields Flds = new Fields();
                foreach (Field fld in _Fields)
                {
                    // The follow-up carries only plain fields: UField entries and the
                    // internal-number field are left out, and nothing is queued when none remain.
                    if (!(fld is UField) && fld.Champ != _ChampInterne)
                    {
                        Flds.Add(fld);
                    }
                }

                if (Flds.Count > 0)
                {
                    InstUpdateNoInterne inst = new InstUpdateNoInterne(_Table, Flds, _Numero);

                    inst.NewIdReplicateur();
                    AddUpdate(inst);
                }
            }

            // Set before the children run, so from here on this instance counts as a replicator
            // instruction.
            TypeInstruction = TypeInstruction.Replicateur;

            if (Instructions.Count != 0)
            {
                foreach (Instruction Inst in Instructions)
                {
                    Inst._WriteSql(Operation, Version, NoReturns);
                }
            }

            NoReturns.Add(NoRetour);
        }
    }
}
