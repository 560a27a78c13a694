using System;

using RepClient;
using RepCommon;
using TemplateObjet;

namespace RenviNex
{
    /// <summary>
    /// Exception propagée depuis le daemon de réplication
    /// </summary>
    public class RepException : Exception
    {
        public RepMessage DistantMsg; // Message ayant donné lieu à l'exception
        public RepError RepError;

        /// <summary>
        /// Constructeur à partir d'un service erreur de type RepError
        /// </summary>
        /// <param name="ErrMsg">Message d'erreur original depuis le serveur</param>
        public RepException(RepMessage ErrMsg) : base(Format(ErrMsg))
        {
            DistantMsg = ErrMsg;

            try
            {
                // Parsed a second time because Format runs statically before the instance exists.
                // Invalid XML leaves RepError null, which GetFormated handles.
                RepError = SerializableXml<RepError>.LoadFromXML(ErrMsg.StrErr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Formate un parametre passé au Daemon (chaine XML) pour créer un message d'erreur
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        private static string Format(RepMessage Message)
        {
            try
            {
                // A base error with a known SQL type gives its text and its raw text on two lines.
                // Every other parsed error gives the raw text only.
                RepError RepError = SerializableXml<RepError>.LoadFromXML(Message.StrErr);
                if (RepError != null)
                {
                    if (RepError.BaseError)
                    {
                        if (RepError.BaseTypeError != RepCommon.StringSQL.SqlCommonError.NONE)
                            return RepError.BaseStringError + "\n" + RepError.BaseStringRawError;
                        else
                            return RepError.BaseStringRawError;
                    }
                    else
                        return RepError.BaseStringRawError;
                }
            }
            catch (Exception)
            {
            }
            // Reached when StrErr is not valid XML or parses to null. An empty StrErr falls back
            // to the answer code.
            if (Message.StrErr != "")
                return Message.StrErr;
            return Message.AnswerCode.ToString();
        }

        public string GetFormated(string StartOfEachLine)
        {
            // Wraps the plain message so both paths share one output format.
            if (this.RepError == null)
                return new RepError { BaseStringRawError = this.Message }.GetFormated(StartOfEachLine);
            return this.RepError.GetFormated(StartOfEachLine);
        }
    }
}
