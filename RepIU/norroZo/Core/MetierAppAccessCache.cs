/*
 * Adds a per-context lookup of app accesses by number. The first call creates a single-key
 * "appaccess" cache in the context's CacheStore, tied to the app_access, profil and profile-group
 * tables. Each miss loads the row through LoadFromNo, which yields null when the row is absent.
 */
using RenviNex;

namespace norroZo.Core
{
    public static class MetierAppAccessCache
    {
        public static MetierAppAccess GetCacheApp(this ContexteMetier ctx, long noAppAccess)
        {
            return ctx.CacheStore.GetOrCreate<long, MetierAppAccess>(() =>
            {
                return new USingleCache<long, MetierAppAccess>("appaccess", (c, no_app_access) =>
                {
                    using (c.Logs.Do("Chargement de l'accès applicatif n°{0}", no_app_access))
                    {
                        return MetierAppAccess.LoadFromNo(c, no_app_access);
                    }
                }, "app_access", "profil", "groupe_profils", "groupe_profils_composition");
            }).Fetch(ctx, noAppAccess);
        }
    }
}
