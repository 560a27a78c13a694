/*
 * Resolves a profile's Rights as an extension on ContexteMetier. Empty profile numbers and the
 * special admin number get new Rights objects directly. Other profiles go through a "droits" cache
 * taken from the context's CacheStore. On a miss, the fetch delegate reads the profile's own
 * rights and program type, ORs in rights from each non-quarantined group, then ANDs the result
 * with the licence's master rights for that type.
 */
using IOLicence;
using LoadResources;
using RenviNex;
using System;

namespace norroZo.Right
{
    public static class MetierParametreRight
    {
        public static Rights GetCacheRights(this ContexteMetier ctx, string NoProfil = null)
        {
            // Null and empty both return before the cache or database is touched.
            if (String.IsNullOrEmpty(NoProfil))
            {
                return new Rights(false);
            }

            if (NoProfil == "16384")
            {   // traitement spécial pour les administrateurs
                var adminRights = new Rights(true);
                return adminRights;
            }

            var NoMagasin = ctx.RepNoMagasin;
            var key = NoProfil;

            // The factory runs only when the store has no such cache. Fetch then serves or loads
            // the entry keyed by the profile number alone.
            var rights = ctx.CacheStore.GetOrCreate<string, Rights>(() =>
            {
                return new USingleCache<string, Rights>("droits", fetchHandler: delegate (ContexteMetier c, string k) {
                    using (c.Logs.Do("Chargement des droits du profil n°{0}", k))
                    {
                        Rights droits = null;
                        TokenKind tk = default(TokenKind);

                        // retrieve standard rights
                        c.SQLReader("SELECT rights, type_prog FROM profil WHERE no_profil = '" + k.Replace("'", "''") + "'", r =>
                        {
                            droits = Rights.FromString(r.DataReader.GetString(0), false);
                            // If several rows match, the last row's rights and type are kept.
                            tk = (TokenKind)r.DataReader.GetValue(1);
                        });
                        // When no profile row matches, droits stays null, so an unknown profile
                        // throws.
                        if (droits == null)
                            throw new LException("Profil n°{0} non trouvé !", k);

                        // et on retouche en fonction des autorisations de groupe...
                        c.SQLReader("SELECT gp.rights FROM groupe_profils_composition gpc " +
                            "LEFT JOIN groupe_profils AS gp ON (gp.no_groupe_profils = gpc.no_groupe_profils) " +
                            "WHERE gp.quarantaine = 0 " +
                            "AND gpc.no_profil = '" + k.Replace("'", "''") + "' and gp.rights <> '*'", r =>
                        {
                            // The query skips groups whose rights are '*', so only explicit masks
                            // are merged.
                            droits.LogicalOr(Rights.FromString(r.DataReader.GetString(0), false));
                        });

                        // on enlève les droits qui ne sont plus autorisés
                        droits.LogicalAnd(OriginalToken.GetMasterRights(c.IOLicence,tk));

                        return droits;
                    }

                },
                        invalidateOnTables: new string[] { "profil", "groupe_profils", "groupe_profils_composition" });

                    }).Fetch(ctx,key);

            return rights;
        }

    }
} // ns
