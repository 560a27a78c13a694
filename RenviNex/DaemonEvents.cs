/*
 * Argument objects passed to daemon message handlers. Each carries the SQL connection and progress
 * object of the running work, plus a named-object dictionary held by reference, so one handler can
 * leave state for another. The two subclasses add the result of a finished instruction or of a
 * finished operation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data;
// Local repository
using logger;
using TemplateObjet;
using RepGestionSQL;
using RenviNex.Replication;
using RepCommon;
using RepCommon.Routing;
using RepClient;
using static RepCommon.StringSQL;
using TemplateObjet.ParamsControl;
using RepClient.Api;
using RepCommon.Ihm;

namespace RenviNex
{
    public class OnHandlerMsgArgs
    {
        public readonly IDbConnection SqlConnection;
        public readonly TemplateObjet.ProgressTraitment OperationTraitment;

        /// <summary>
        /// Held by reference, not copied, and may be null, in which case GetContext returns null.
        /// </summary>
        readonly Dictionary<string, object> Context;
        public object CreateContext(string ContextName, object Context)
        {
            // Dictionary.Add throws ArgumentException if ContextName is already present, so each
            // name can be created once per shared dictionary.
            this.Context.Add(ContextName, Context);
            return Context;
        }
        public object GetContext(string ContextName)
        {
            // A missing name and a stored null value both give null.
            if (Context != null && Context.ContainsKey(ContextName))
                return Context[ContextName];
            return null;
        }

        public OnHandlerMsgArgs(IDbConnection SqlConnection,
            TemplateObjet.ProgressTraitment OperationTraitment, Dictionary<string, object> Context)
        {
            this.SqlConnection = SqlConnection;
            this.OperationTraitment = OperationTraitment;
            this.Context = Context;
        }
    }

    public class OnInstructionDoneMsgArgs :OnHandlerMsgArgs
    {
        public readonly NoReturn No;
        public OnInstructionDoneMsgArgs(NoReturn No, IDbConnection SqlConnection,
            TemplateObjet.ProgressTraitment OperationTraitment, Dictionary<string, object> Context) :
            base(SqlConnection, OperationTraitment, Context)
        {
            this.No = No;
        }
    }

    public class OnOperationDoneMsgArgs : OnHandlerMsgArgs
    {
        public readonly NoReturns Nos;
        public OnOperationDoneMsgArgs(NoReturns Nos, IDbConnection SqlConnection,
            TemplateObjet.ProgressTraitment OperationTraitment, Dictionary<string, object> Context) :
            base(SqlConnection, OperationTraitment, Context)
        {
            this.Nos = Nos;
        }
    }
}
