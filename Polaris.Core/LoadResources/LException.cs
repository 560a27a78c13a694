using System;

namespace LoadResources
{
    // Exception dont le message est un texte traduit et formaté (LoadPack.StringFormat).
    [Serializable]
    public class LException : Exception
    {
        public LException(string fmt, params object[] args)
            : base(LoadPack.StringFormat(fmt, args))
        {
        }

        public LException(Exception inner, string fmt, params object[] args)
            : base(LoadPack.StringFormat(fmt, args), inner)
        {
        }
    }
}
