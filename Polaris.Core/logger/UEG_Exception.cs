/*
 * Carries a numbered error and its arguments inside an exception, and uses the error's text as the
 * exception message. Every public constructor leads to the private one, which stores the UError
 * and hands its text to the base message. The static helpers search an exception's inner chain,
 * including the members of each AggregateException, for a given type.
 */
using System;
using System.Data.Common;

namespace logger
{
    // Erreur codée : numéro d'erreur et ses paramètres.
    [Serializable]
    public class UError
    {
        public uint IdErr;
        public object[] Args;

        public UError(uint idErr, object[] args)
        {
            IdErr = idErr;
            // Null arguments become an empty array, so ToString can always read Args.Length.
            Args = args ?? new object[0];
        }

        public override string ToString()
        {
            // Code 0x1F with arguments 3 and "x" gives "Erreur 0x0000001F : 3 ; x".
            string s = string.Format("Erreur 0x{0:X8}", IdErr);
            return Args.Length == 0 ? s : s + " : " + string.Join(" ; ", Args);
        }
    }

    // Exception portant une erreur codée (UError).
    [Serializable]
    public class UEG_Exception : Exception
    {
        public readonly UError UError;

        public UEG_Exception(uint code, params object[] args)
            : this(null, code, args)
        {
        }

        public UEG_Exception(Exception inner, uint code, params object[] args)
            : this(inner, new UError(code, args))
        {
        }

        // Code pris dans une énumération d'erreurs (ErrorCodes...).
        public UEG_Exception(Enum code, params object[] args)
            : this(null, new UError(Convert.ToUInt32(code), args))
        {
        }

        private UEG_Exception(Exception inner, UError error)
            : base(error.ToString(), inner)
        {
            UError = error;
        }

        // Première exception du type demandé dans la chaîne des InnerException (et des AggregateException), sinon null.
        public static Exception ContainsExceptionType(Exception e, Type type)
        {
            // Depth-first search: each exception is tested before its aggregate members, which are
            // searched in order before the next InnerException is checked.
            for (; e != null; e = e.InnerException)
            {
                if (type.IsInstanceOfType(e))
                    return e;
                if (e is AggregateException)
                    foreach (Exception i in ((AggregateException)e).InnerExceptions)
                    {
                        Exception r = ContainsExceptionType(i, type);
                        if (r != null)
                            return r;
                    }
            }
            return null;
        }

        public static DbException ContainsDbError(Exception e)
        {
            // Finds a provider database error, such as SqlException, wrapped anywhere in the
            // chain; returns null when there is none.
            return ContainsExceptionType(e, typeof(DbException)) as DbException;
        }
    }

    [Serializable]
    public class FENBEZO_Exception : UEG_Exception
    {
        public FENBEZO_Exception(uint code, params object[] args)
            : base(code, args)
        {
        }
    }
}
