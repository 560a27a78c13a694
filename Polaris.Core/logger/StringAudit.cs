using System;

namespace logger
{
    // Mise en forme des données d'audit NF525 : valeurs séparées par des tabulations -> « v1 | v2 | ... ».
    public static class StringAudit
    {
        public static string FormatAuditNF(string donnees)
        {
            if (string.IsNullOrEmpty(donnees))
                return "";
            return string.Join(" | ", donnees.TrimEnd('\t').Split('\t'));
        }
    }
}
