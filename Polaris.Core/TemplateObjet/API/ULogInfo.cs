/*
 * Copies a ULog's id, name, entry count and error and warning flags into plain fields that can be
 * written as XML; changes made to the log afterwards are not reflected.
 */
using System;
using logger;

namespace TemplateObjet.API
{
    // Résumé d'un journal rendu par un traitement (greffon) : identifiants et bilan.
    [Serializable]
    public class ULogInfo : SerializableXml<ULogInfo>
    {
        public string CtxLogId;
        public string LogName;
        public int NbEntries;
        public bool HasErrors;
        public bool HasWarning;

        public ULogInfo()
        {
        }

        public ULogInfo(ULog log)
        {
            CtxLogId = log.CtxLogId;
            LogName = log.Name;
            NbEntries = log.NbEntries;
            HasErrors = log.HasErrors;
            HasWarning = log.HasWarning;
        }
    }
}
