/*
 * Defines four message kinds with implicit values, from String as 0 to Maintenance as 3.
 */
using System;

namespace RenviNex.Utilitaire
{
    public enum TypeMessage { String, Debit, Login, Maintenance }
}
