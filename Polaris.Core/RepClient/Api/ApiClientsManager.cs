using System;
using System.Collections.Concurrent;

namespace RepClient.Api
{
    // Clients d'API d'un service, créés à la demande (constructeur (WebAPI)) puis réutilisés.
    public class ApiClientsManager
    {
        public readonly WebAPI WebAPI;
        private readonly ConcurrentDictionary<Type, object> _Clients = new ConcurrentDictionary<Type, object>();

        public ApiClientsManager(WebAPI WebAPI)
        {
            this.WebAPI = WebAPI;
        }

        public T GetApi<T>() where T : class
        {
            return (T)_Clients.GetOrAdd(typeof(T), t => Activator.CreateInstance(t, WebAPI));
        }
    }
}
