/*
 * Turns any value into display text, preferring a non-empty Description on the enum member.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace ZalvarenControl
{
    // Texte affiché d'une valeur : la Description d'un membre d'énumération, sinon son nom.
    internal static class Libelles
    {
        public static string Libelle(object Valeur)
        {
            if (Valeur is Enum)
            {
                // A combined flags value or an undefined number has no field of that name, so it
                // falls back to its plain text.
                FieldInfo f = Valeur.GetType().GetField(Valeur.ToString());
                DescriptionAttribute d = f == null ? null : f.GetCustomAttribute<DescriptionAttribute>();
                if (d != null && d.Description != "")
                    return d.Description;
            }
            return Convert.ToString(Valeur);
        }
    }
}
