using System;


namespace RenviNex.Utilitaire.IMessage
{
    /// <summary>
    /// Interface permettant de s'abstraire du type de transport utilisé
    /// pour communiquer avec le point de distribution des messages.
    /// (Peut aussi bien être Web, que strictement HTTP, que strictement SMTP)
    /// </summary>
    public abstract class UMessageHandler
    {
        /// <summary>
        /// Bit flags: a handler declares several capabilities by OR-ing them.
        /// </summary>
        [Flags]
        public enum Supports
        {
            None = 0,
            SmallAttachment = 1,
            BigAttachment = 2,
            SmallBody = 4,
            BigBody = 8,
            // destinataires et contenus pris en charge (processeurs de 004)
            System = 16,
            Contact = 32,
            /// <summary>
            /// Both and Body are combinations. Test them with (value &amp; Both) == Both when every
            /// bit is required, and != 0 when one suffices.
            /// </summary>
            Both = System | Contact,
            Phone = 64,
            LocalPath = 128,
            Subject = 256,
            Body = SmallBody | BigBody
        }

        public abstract string ID
        {
            get;
        }

        public abstract string SchemeName { get; }

        /// <summary>
        /// None means the handler declares no capability.
        /// </summary>
        public abstract Supports Supporting { get; }

        public abstract bool Match(string recipient);
    }

}
