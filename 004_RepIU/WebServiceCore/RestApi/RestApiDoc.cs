using System;

namespace WebServiceCore.RestApi
{
    // Documentation d'une méthode ou d'un type exposé par l'API REST.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RestApiDocAttribute : Attribute
    {
        public readonly string Readme;

        public RestApiDocAttribute(string Readme)
        {
            this.Readme = Readme;
        }
    }
}
