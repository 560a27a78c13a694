/*
 * Loads business parameters for the context's store and an optional profile, and returns them
 * through a cache. GetCacheParameters asks the context's cache store for a single cache named
 * params, supplying a factory for it, and fetches it with a key built from the store and profile.
 * The loader reads either profile or global parameters, then sets Drafting from the context's
 * modes. Four parameter table names are passed when the cache is created.
 */
using System;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using RepClient;
using RepCommon;
using RenviNex;
using RepMetier.Html.AutoDoc;
using RepMetier.InterfaceBackOfice;
using RepMetier.InterfaceBackOfice.ReportTemplateDocument;
using RepMetier.Table.AutoDoc;
using TemplateObjet;
using TemplateObjet.Client;
using TemplateObjet.CodeBarre;
using TemplateObjet.Metier;
using TemplateObjet.ParamsControl;
using TemplateObjet.SaisieSpecifique;
using TemplateObjet.SystemCaches;
using TemplateObjet.TaxeFiscale.Import;
using static System.String;

namespace norroZo.Parametre {
	/// <summary>
	/// A lookup key that pairs a store number with an optional profile number, both held as
	/// strings.
	/// </summary>
	public struct MetierParametreCacheKey {
		public String NoMagasin;

		public String NoProfil;

		public MetierParametreCacheKey( String noMagasin, String noProfil = null ) {
			NoMagasin = noMagasin;
			NoProfil = noProfil;
		}

		/// <summary>
		/// A null profile stays null after conversion; for example, (12, null) gives NoMagasin "12"
		/// and NoProfil null.
		/// </summary>
		public MetierParametreCacheKey( long noMagasin, long? noProfil = null ) :
			this( noMagasin.ToString(), noProfil?.ToString() ) {
		}
	}

	public static class MetierParametreCache {
		public static MetierParametre GetCacheParameters( this ContexteMetier ctx, String noProfil = null ) {
			// The store always comes from the context, so callers can only choose the profile.
			var storeKey = ctx.RepNoMagasin;

			return ctx.CacheStore.GetOrCreate<MetierParametreCacheKey, MetierParametre>(
					() => new USingleCache<MetierParametreCacheKey, MetierParametre>(
							"params",
							delegate( ContexteMetier c, MetierParametreCacheKey k ) {
								MetierParametre parametre;

								var paramsSet = c.ParamsSet;

								// A null or empty profile falls through to the global parameters
								// of the store.
								if ( k.NoProfil != "" && k.NoProfil != null ) {
									using ( c.Logs.Do( "Chargement des paramètres du profil n°{0}", k.NoProfil ) ) {
										parametre = MetierParametre.LoadFromRepMagasinProfil(
												c,
												c.IOLicence,
												paramsSet,
												k.NoMagasin,
												k.NoProfil
										);
									}
								} else {
									using ( c.Logs.Do( "Chargement des paramètres globaux" ) ) {
										parametre = MetierParametre.LoadFromRepMagasin(
												c,
												c.IOLicence,
												paramsSet,
												k.NoMagasin
										);
									}
								}

								// This runs after either branch, so profile and global parameters
								// both get Drafting true whenever the context is isolated or in
								// ModeEcoleCaisse.
								parametre.Drafting = c.IsolatedMode || c.ModeEcoleCaisse;

								return parametre;
							},
							"params_base",
							"params_magasin",
							"params_magasin_profil",
							"params_profil"
					)
			).Fetch(
					ctx,
					new MetierParametreCacheKey(
							noMagasin: storeKey,
							noProfil: noProfil
					)
			);
		}
	}
}
