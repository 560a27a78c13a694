/*
 * Turns an exception chain into an XML-serializable error record. The constructor joins the
 * messages of the exception and each inner exception, one per line. It also marks the first
 * DbException met as a database error, classifying it by SQLSTATE when it is a PostgresException.
 * GetFormated renders the summary and the raw messages as prefixed lines.
 */
using System;
using System.Data.Common;
using System.Text;
using Npgsql;
using RepCommon;
using TemplateObjet;

namespace RepClient
{
    // Erreur d'un traitement du service, renvoyée au client en XML dans RepMessage.StrErr.
    public class RepError : SerializableXml<RepError>
    {
        public bool BaseError;                                  // erreur venant de la base de données
        public StringSQL.SqlCommonError BaseTypeError = StringSQL.SqlCommonError.NONE;
        public string BaseStringError = "";
        public string BaseStringRawError = "";

        public RepError()
        {
        }

        public RepError(Exception Error)
        {
            StringBuilder raw = new StringBuilder();
            for (Exception ex = Error; ex != null; ex = ex.InnerException)
            {
                if (raw.Length > 0)
                    raw.Append("\n");
                raw.Append(ex.Message);
                // Only the first database exception in the chain is classified; deeper ones add
                // their message but leave the type and summary unchanged. A DbException that is
                // not a PostgresException sets BaseError with no type and an empty summary.
                if (ex is DbException && !BaseError)
                {
                    BaseError = true;
                    PostgresException pg = ex as PostgresException;
                    if (pg != null)
                    {
                        BaseTypeError = StringSQL.ReturnSqlCommonError(pg.SqlState);
                        BaseStringError = string.Format("{0} (SQLSTATE {1})", BaseTypeError, pg.SqlState);
                    }
                }
            }
            BaseStringRawError = raw.ToString();
        }

        public string GetFormated(string StartOfEachLine)
        {
            StringBuilder sb = new StringBuilder();
            // Blank lines are dropped, so with no database summary only the raw messages appear.
            // Each kept line gets the prefix, loses a trailing CR and ends with the platform
            // newline.
            foreach (string line in (BaseStringError + "\n" + BaseStringRawError).Split('\n'))
            {
                if (line.Trim() != "")
                    sb.Append(StartOfEachLine).Append(line.TrimEnd('\r')).Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
