/*
 * Ranks journal lines from debug to audit; the number is what each file line stores, and the
 * Description is the label shown on the console.
 */
using System.ComponentModel;

namespace logger
{
    // Niveau d'une ligne de journal.
    public enum LogLevel
    {
        [Description("DEBUG")]
        Debug = 0,
        [Description("INFO")]
        INFORMATION = 1,
        [Description("ATTENTION")]
        Warn = 2,
        [Description("ERREUR")]
        Error = 3,
        [Description("NF525")]
        Audit = 4
    }
}
