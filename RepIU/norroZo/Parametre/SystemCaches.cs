/*
 * Fills a parameter set's system cache with six reference-data caches. Each one is a bulk cache
 * keyed by record number. It is filled by running its query and turning every row into a new item,
 * and it gets one table name for invalidation. InitSystemCache builds all six and passes them to
 * InstallCache in a single call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using RenviNex;
using RepGestionSQL;
using TemplateObjet.ParamsControl;
using TemplateObjet.SystemCaches;

namespace norroZo.Parametre {
	public static class SystemCaches {
		private static IEnumerable<T> CreateCommonCache<T>(
				UCacheStore cacheStore,
				String cacheName,
				String query,
				params String[] invalidateOnTables
		) where T: CacheItem, new() {
			// A factory is supplied rather than a cache, so the bulk cache is only built when the
			// store asks for it.
			return cacheStore.GetOrCreate<long, T>(
					() => new UBulkCache<long, T>(
							null,
							true,
							cacheName,
							( ContexteMetier lctx, ConcurrentDictionary<long, T> cache ) => {
								lctx.SQLReader(
										query,
										r => {
											// T needs a public parameterless constructor, which
											// the new() constraint enforces, so each row can be
											// loaded into a fresh item.
											var item = new T();
											item.LoadFromDbReader( r.DataReader );
											// If two rows share the same No, TryAdd keeps the
											// first one and silently drops the later ones.
											cache.TryAdd( item.No, item );
										}
								);
							},
							invalidateOnTables
					)
			);
		}

		public static void InitSystemCache( UCacheStore cacheStore, ParamsSet paramsSet ) {
			// In each call, the last argument names the same table its query reads, so that table
			// is the one tied to the cache.
			paramsSet.SystemCache.InstallCache(
					CreateCommonCache<Magasin>( cacheStore, "magasins", "SELECT * FROM magasin", "magasin" ),
					CreateCommonCache<Societe>(
							cacheStore,
							"societes",
							"SELECT * FROM societe",
							"societe"
					),
					CreateCommonCache<Monnaie>(
							cacheStore,
							"monnaies",
							"SELECT * FROM monnaies",
							"monnaies"
					),
					CreateCommonCache<Pays>( cacheStore, "pays", "SELECT * FROM pays", "pays" ),
					CreateCommonCache<Profil>( cacheStore, "profils", "SELECT * FROM profil", "profil" ),
					CreateCommonCache<Collection>(
							cacheStore,
							"collections",
							"SELECT * FROM collection",
							"collection"
					)
			);
		}
	}
}
