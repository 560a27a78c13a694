/*
 * Declares three plugin contracts. A command plugin runs against a database connection with a
 * progress traitment, an environment, a culture and string arguments, and reports the rights it
 * needs and its name. A cascade over an Instruction can be stopped or queried, and an instruction
 * plugin turns an Operation and an Instruction into Instructions.
 */
using System;



using TemplateObjet.API;

using IOLicence;

using TemplateObjet;
using RenviNex.Replication;
using System.Globalization;
using System.Data;
using RepGestionSQL;

namespace RenviNex
{
    public interface ICmdPlugin
    {
        Replication.NoReturns Run(ProgressTraitment OperationTraitment, RepEnvironment Environment, IDbConnection SqlConnection, CultureInfo SlotCulture, params String[] Arg);
        CSTRights NeedRights();
        String GetTraitmentName();
    }

    namespace Replication
    {
        public interface IInstructionCascade
        {
            void StopCascade();

            Boolean DoCascade();

            void SetReplicateurInstruction();

            Instruction GetInstruction();

        }
    }



    public interface IInstructionPlugin
    {
        Instructions Run(Operation Operation, Instruction Instruction, params Object[] Arg);
        String GetTraitmentName();
        ULogInfo ULogInfo { get; }
    }
}
