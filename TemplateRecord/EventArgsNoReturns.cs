using System;
using RenviNex.Replication;

namespace TemplateRecord
{
    // Retours du service de réplication après un enregistrement.
    public class EventArgsNoReturns : EventArgs
    {
        /// <summary>
        /// Holds the instance given to the constructor. Nothing checks it for null.
        /// </summary>
        public readonly NoReturns NoReturns;

        public EventArgsNoReturns(NoReturns NoReturns)
        {
            this.NoReturns = NoReturns;
        }
    }
}
