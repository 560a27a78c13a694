using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using EmbeddedHttpServer.Core;
using RepClient.Api;
using RepCommon;
using RenviNex;
using RepGestionSQL;
using TemplateObjet.API;

namespace norroZo.Utilitaire
{
	/// <summary>
	/// Le Helper pour gérer les fichiers photos
	/// </summary>
	public class PhotoHelper
	{
		static readonly object _MediaFileBuildSync = new object();

		/// <summary>
		/// La version originale
		/// </summary>
		public PhotoHelper Original => _Original;
		private PhotoHelper _Original;

		private long _NoPhoto;
		private string _BasePath;

		private string _PhotoPath;
		/// <summary>
		/// Le chemin de la photo, calculé automatiquement dépendant du type de redimensionnement
		/// </summary>
		public string PhotoPath => _PhotoPath ?? (_PhotoPath = GetPhotoPathFor( _PhotoSize ) );

		private string _PhotoFilename;
		/// <summary>
		/// Le chemin de la photo calculé automatiquement dépendant du type de redimensionnement
		/// </summary>
		public string PhotoFilename
		{
			get {
				if( _PhotoFilename == null )
				{
					// Le chemin du dossier
					string photoPath = this.PhotoPath;

					// Toutes les extensions
					foreach( var photoFilename in Directory.EnumerateFiles( photoPath , BaseName + ".*" ) )
					{
						_PhotoFilename = Path.Combine( photoPath , photoFilename );
					}
				}
				return _PhotoFilename;
			}
		}

		/// <summary>
		/// Retourne vrai si le fichier de la photo existe
		/// </summary>
		public bool Exists => PhotoFilename != null;

		/// <summary>
		/// La taille de l'image
		/// </summary>
		public PhotoSize PhotoSize => _PhotoSize;
		private PhotoSize _PhotoSize;

		private Size? _ResolvedPhotoSize;
		/// <summary>
		/// La taille de l'image en nombre de pixels
		/// </summary>
		public Size Size => _ResolvedPhotoSize ?? ( _ResolvedPhotoSize = GetSizeFromType( _PhotoSize ) ) ?? default(Size);

		/// <summary>
		/// Le nom du fichier sans le chemin et sans l'extension
		/// </summary>
		public string BaseName => _NoPhoto.ToString();

		/// <summary>
		/// Retourne vrai si c'est l'originale
		/// </summary>
		public bool IsOriginal => _PhotoSize == PhotoSize.ORIGINAL;

		/// <summary>
		/// Création du helper spécialisé pour gérer les photos
		/// </summary>
		public PhotoHelper(ContexteReplicateur ctx , long noPhoto , PhotoSize? photoSize = null)
		{
			_NoPhoto = noPhoto;
			_BasePath = ctx.Daemon.Config.ZonePath;
			if( photoSize.HasValue )
				_PhotoSize = photoSize.Value;
			else
				_PhotoSize = (PhotoSize)ctx.UserParams.GetInt32( "ParamsDiversLocalPhotoSize" ); // on va chercher dans les options utilisateur

			// la version original a besoin d'elle même
			_Original = _PhotoSize != PhotoSize.ORIGINAL ? new PhotoHelper( ctx , noPhoto ,PhotoSize.ORIGINAL ) : this;
		}

		/// <summary>
		/// Retourner la taille en nombre de pixels par rapport au type de surdimensionement
		/// </summary>
		private Size GetSizeFromType(PhotoSize type )
		{
			switch( type ) {
				case PhotoSize.THUMBNAIL	: return new Size( 64 , 64 );
				case PhotoSize.SMALL		: return new Size( 128 , 128 );
				case PhotoSize.MEDIUM		: return new Size( 256 , 256 );
				case PhotoSize.LARGE		: return new Size( 512 , 512 );
				case PhotoSize.XLARGE		: return new Size( 1024 , 1024 );
				default						: return new Size( 8192 , 8192 );
			}
		}

		/// <summary>
		/// Retourner le chemin dépendant de la photo à redimensionner
		/// </summary>
		private string GetPhotoPathFor(PhotoSize type)
		{
			var size = GetSizeFromType( type );

			// On redimensionne pas 
			var photopath = type != PhotoSize.ORIGINAL ? Path.Combine( this._BasePath , "web-cache" , "medias" , "photos" , size.Width + "x" + size.Height ) : Path.Combine( _BasePath , "medias" , "photos" );

			// on va couper chaque lettre de l'index de la photo en lettre pour créer l'arbre de dossier
			var noPhoto = _NoPhoto.ToString();

			for( var i = 0; i < noPhoto.Length;i++ )
			{
				photopath = Path.Combine( photopath , noPhoto[i].ToString() );
			}

			if( !Directory.Exists( photopath ) ) Directory.CreateDirectory( photopath );

			return photopath;
		}

		/// <summary>
		/// Effacer toutes les photos dans tous les sens
		/// </summary>
		public void Delete()
		{
			// on va parcourir toutes les tailles
			foreach( PhotoSize photoSize in Enum.GetValues( typeof( PhotoSize ) ) )
			{
				var photoPath = GetPhotoPathFor( photoSize );
				foreach( var newf in Directory.EnumerateFiles( photoPath , BaseName + ".*" ) )
				{
					var path = Path.Combine( photoPath , newf );
					if( File.Exists( path ) ) File.Delete( path );
				}
			}
		}
		/// <summary>
		/// Récupérer la photo depuis la base de données
		/// </summary>
		public string RappatriementDepuisBase(ContexteMetier ctx, string data = null , bool TriggerOFF = false)
		{
			string pathImage = null;

			if( data == null )
			{
				//STATIQUE : table photo
				ctx.SQLReader( $"SELECT data FROM photo WHERE no_photo = {_NoPhoto}" , ( row) => {
					data = row.DataReader.GetString( 0 );
				} );
			}

			// Si il y a une photo encodée en base64
			if( data != "" && data != null )
			{
				// on s'assure que la photo n'existe pas sous un format quelconque -> idéal pour éviter les bugs!
				Delete();

				// Décoder la photo
				var raw = Convert.FromBase64String( data );

				using( Image image = Image.FromStream( new MemoryStream( raw ) ) )
				{
					// Récupérer le type de l'extension
					string extension = ".jpg";
					foreach( var encoder in ImageCodecInfo.GetImageEncoders().Where( x => x.FormatID == image.RawFormat.Guid ).FirstOrDefault().FilenameExtension.Split( ';' ) ) {
						extension = encoder.Substring( 1 ).ToLower();
						break;
					}

					// Sauver la photo
					pathImage = Path.Combine( Original.PhotoPath , Original.BaseName + extension );
					using( FileStream file = File.Create( pathImage ) ) {
						file.Write( raw , 0 , raw.Length );
					}
				}

				// Effacer la photo
				if( TriggerOFF ) {
					ctx.Transaction( true );
					try {
						//STATIQUE : table photo
						ctx.SQLReader( "ALTER TABLE photo DISABLE TRIGGER USER" );
						ctx.SQLReader( $"UPDATE photo SET data = '' WHERE no_photo = {_NoPhoto}" );
						ctx.SQLReader( "ALTER TABLE photo ENABLE TRIGGER USER" );
						ctx.Commit();
					}
					catch {
						ctx.RollBack();
						throw;
					}
				}
				else { //STATIQUE : table photo
					ctx.SQLReader( $"UPDATE photo SET data = '' WHERE no_photo = {_NoPhoto}" );
				}
			}
			return pathImage;
		}

		/// <summary>
		/// Retourner le fichier de la photo, en le construisant si besoin
		/// </summary>
		public string GetSafePhotoFilename(ContexteReplicateur ctx)
		{
			string retour = PhotoFilename;
			if( retour == null ) {
				// Par défaut, on va prendre le côté photo, pour l'application mobile
				lock( _MediaFileBuildSync ) {

					// On va vérifier si on a le fichier en interne
					retour = PhotoFilename;
					if( retour == null ) {
						// Le nombre de photo de la base de données trouvé
						var count = ctx.SqlQueryScalar<int>( $"SELECT COUNT(*) FROM photo WHERE no_photo = {_NoPhoto}" );
						if( count < 1 )
						{
							return null;
						}

						// le fichier original de la photo
						var original = Original.PhotoFilename;

						// Si l'original n'existe pas, on le rapatrie depuis la base
						if( original == null && ctx.Daemon.IsTLR ) {
							original = RappatriementDepuisBase( ctx );
						}

						if( original != null ) {
							// Si c'est directement l'original
							if( IsOriginal ) {
								retour = original;
							}
							// Sinon on redimensionne à la volée
							else {
								retour = Path.Combine( PhotoPath , BaseName + Path.GetExtension( original ) );

								// Si le fichier n'est pas en cours d'écriture
								// On va essayer de d'accéder au fichier pendant 30 seconde max
								var slot = 30;
								while( slot-- > 0 ) {
									try {
										// On l'exporte en mode redimensionané
										HttpResource.BuildThumbnail( original , retour , Size );
										slot = 0;
									}
									catch( IOException e ) // Si le fichier est utilisé par un autre processus
									{
										// il faut attendre la sortie
										if( e.HResult == -2147024864 ) {
											ctx.ProgressTraitment.CancelableSleep( 1000 );
										}
										else throw;
									}
								}

							}
						}
						// Sinon on va le récupérer auprès du superviseur
						else {
							if( !ctx.Daemon.IsTLR ) {
								using( ctx.Logs.Do( "Téléchargement de la photo n°{0} (taille {1}) auprès du service parent" , _NoPhoto , _PhotoSize ) ) {
									try {
										var args = new RestJsonApiArgs().WantXferInfo();
										using( var photoStream = new MemoryStream() ) {
											//Patch : Ne pas bloqué plusieurs user
											ctx.Logs.DoStep( "Attente canal" );
											MetierSequencePhoto._DownloadPhotoFromParentSync.WaitOne();
											try {
												ctx.Logs.DoStep( "Rappatriement" );
												ctx.APIs.GetApi<ClientFiles>().MediaGetPhoto( ( a ) => {
													// On copie le contenu du flux HTTP directement dans le fichier qui nous interesse
													a.ResponseStream.CopyTo( photoStream );
												} , _NoPhoto , _PhotoSize , args: args );
											}
											finally {
												MetierSequencePhoto._DownloadPhotoFromParentSync.Release();
											}

											if( photoStream.Length > 0 ) {
												photoStream.Seek( 0 , SeekOrigin.Begin );
												retour = Path.Combine( PhotoPath , BaseName ) + "." + HttpResource.GetExtensionFromContentType( args.XferInfo.ContentType );
												using( var saveFile = File.Create( retour ) ) {
													// Copie de fichier avec synchro sur ctxproc + blocage
													ctx.ProgressTraitment.Copy( photoStream , saveFile );
												}
											}
										}

									}
									catch( ApiException ex ) {
										ctx.Logs.Warning( ex , "impossible de télécharger la photo n°{0} depuis le service superviseur" , _NoPhoto );
										return "";
									}

								}
							}
						}
					}
				}
			}

			return retour != null && File.Exists( retour ) ? retour : null;
		}
	}
}
