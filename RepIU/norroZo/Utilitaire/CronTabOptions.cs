/*
 * Defines combinable flag options for scheduled tasks, each member owning one bit from 1 up to
 * 1024, with French labels in Description attributes.
 */
using System;
using System.ComponentModel;

namespace norroZo.Utilitaire
{
    [Flags]
    public enum CronTabOptions
    {
        [Description("Non utilisé")]
        NonUsed1 = 1 << 0,
        [Description("Tâche système")]
        SystemTask = 1 << 1,
        /// <summary>
        /// Alias sharing SystemTask's value (2), so either name tests the same bit.
        /// </summary>
        SYSTEM = SystemTask,
        [Description("Seulement en cas d'erreur")]
        SendOnlyWhenError = 1 << 2,
        [Description("Prévenir les connectés au service")]
        WarnEverybody = 1 << 3,
        [Description("Supprimer la tâche après son exécution")]
        DeleteAfterExecution = 1 << 4,
        [Description("Afficher la progression sur l'OSD pour le propriétaire")]
        OSDInform = 1 << 5,
        [Description("Afficher la progression sur l'OSD pour tous")]
        OSDInformAll = 1 << 6,
        [Description("Ne pas exécuter si heure manquée")]
        DoNotIfInLate = 1 << 7,
        [Description("Exécuter sur le TLR")]
        StartTLR = 1 << 8,
        /// <summary>
        /// Example: SystemTask | DebugMode gives 2 + 512 = 514.
        /// </summary>
        [Description("Exécuter en mode débogage")]
        DebugMode = 1 << 9,
        [Description("Afficher la progression sur la console du propriétaire")]
        ConsoleInform = 1 << 10
    }
}
