using System.Collections.Generic;
using TemplateObjet.SystemCaches;

namespace TemplateObjet.ParamsControl
{
    // Jeu de paramètres d'un service (RenviNex le rend par ContexteMetier.ParamsSet).
    public class ParamsSet
    {
        public readonly SystemCacheSet SystemCache = new SystemCacheSet();

        // Caches des tables système (magasins, sociétés, ...) installés au démarrage, par type de ligne.
        public class SystemCacheSet
        {
            private IEnumerable<CacheItem>[] _Caches = new IEnumerable<CacheItem>[0];

            public void InstallCache(params IEnumerable<CacheItem>[] Caches)
            {
                _Caches = Caches;
            }
        }
    }
}
