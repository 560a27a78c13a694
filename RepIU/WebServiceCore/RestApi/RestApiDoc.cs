using System;

namespace WebServiceCore.RestApi
{
    // Documentation d'une méthode ou d'un type exposé par l'API REST : texte, et page Readme liée.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RestApiDocAttribute : Attribute
    {
        public readonly string Texte;
        /// <summary>
        /// Optional, set as a named argument. Only one such attribute is allowed per target.
        /// </summary>
        public string Readme;

        public RestApiDocAttribute(string Texte)
        {
            this.Texte = Texte;
        }
    }
}
