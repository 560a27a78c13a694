using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using NetworkLayer.Utilitaires;
using RenviNex;
using TemplateObjet;

namespace norroZo.Utilitaire
{
	/// <summary>
	/// La class d'api qui réalise les envois de sms.
	/// </summary>
	public class SendSMS
	{
		/// <summary>
		/// Enumération représentant les différents statuts d'un travail
		/// </summary>
		public enum StatutTravail
		{
			[Description("Nouveau")]
			Nouveau = 0,
			/// <summary>
			/// These aliases share a value with Nouveau, as En_cours does with Encours and
			/// AttenteValidation with Attente. They compare equal, and the number the server
			/// returns cannot tell them apart.
			/// </summary>
			[Description("Nouveau")] AttenteParametrage = Nouveau,
			[Description("Nouveau")] En_attente = Nouveau,

			[Description("Planifié")]
			Planifie = 1,

			[Description("Préparation")]
			Preparation = 2,

			[Description("En cours")]
			Encours = 3,
			[Description("En cours")] En_cours = Encours,

			[Description("Terminé")]
			Termine = 4,

			[Description("Annulé")]
			Annule = 5,

			[Description("Erreur")]
			Erreur = 6,

			[Description("Attente")]
			Attente = 7,
			[Description("Attente")] AttenteValidation = Attente,
		}

		/// <summary>
		/// Enumération représentant les types de message possible (SMS,EMAIL,.....)
		/// </summary>
		public enum TypeMessage
		{
			SMS = 0
		}

		/// <summary>
		/// Enumération représentant les codes de retour lorsqu'on obtient les adresses invalides
		/// </summary>
		public enum CodeDeRetour
		{
			/// <summary>
			/// Values match the numeric codes read in GetAdressesInvalidesSMS. Inconnue (-1) is
			/// what any other or unreadable code becomes.
			/// </summary>
			[Description("Erreur de inconnue")]
			Inconnue = -1,

			[Description("Le client ne souhaite plus recevoir de SMS")]
			Bloquer = 0,

			[Description("Le numéro de téléphone est invalide ou inconnu")]
			EchecPermanent = 2,

			[Description("Le SMS n'a pu être distribué pour des raisons techniques")]
			EchecTemporaire = 16,
		}

		/// <summary>
		/// La class gestion un encart "message"
		/// </summary>
		public class Message : SerializableJSON<Message>
		{
			public int id;
			public TypeMessage type;
			public string titre;
			public string sujet;
			public string corps;
			public bool publicite;
		}
		/// <summary>
		/// La class gestion un encart "travail"
		/// </summary>
		public class Travail : SerializableJSON<Travail>
		{
			public int id_travail;
			public Message message;
			public System.DateTime date;
			public StatutTravail statut;

			public double credit_sms_prevu;
			public double credit_sms_reel;

			public int cpt_total_envoi;
			public int cpt_total_bloque;
			public int cpt_total_erreur;
			public int cpt_total_invalide;

			/// <summary>
			/// Marked NonSerialized, so serializers that honour the attribute leave it out.
			/// </summary>
			[NonSerialized]
			public int Nb_Membre;
		}

		/// <summary>
		/// La class gestion une adresse invalide -> elle contient le téléphone, le ptt et le code de retour
		/// </summary>
		public class AdresseInvalide
		{
			public string Tel;
			public string PTT;
			public CodeDeRetour CodeDeRetour;
		}

		NetworkLayer.Utilitaires.HttpClient _CommApiCall;
		string _Address = "comm-api.sms-service.example";
		/// <summary>Adresse du service comm-api (réglage ; un stand-in local pour les essais)</summary>
		public static string CommApiUrl = "https://comm-api.sms-service.example";

		/// <summary>
		/// Le paramètrage des informations d'identification à l'API
		/// </summary>
		public SendSMS(ContexteMetier ContexteMetier)
		{
			_CommApiCall = new NetworkLayer.Utilitaires.HttpClient();

			// Upper-cased before the prefix test, so a lowercase "pl-" is stripped too.
			string Identifiant = ContexteMetier.IOLicence.LicenceID.ToUpper();
			string MotDePasse = ContexteMetier.IOLicence.Passphrase;

			//on vérifie que le préfixe (PL-) et suffixe (-001) soient bien enlever sur l'identifiant comm-api
			if( Identifiant.StartsWith( "PL-" ) ) {
				Identifiant = Identifiant.Substring( 3 );
				// The suffix is cut only when at least two dashes remain. "AB-CD-001" becomes
				// "AB-CD". "ABC-001" is kept as is, because its only dash is both the first and
				// the last.
				int pos = Identifiant.LastIndexOf( '-' );

				//si on trouve un tiret pour le suffixe
				if( pos > 0 && Identifiant.IndexOf( '-' )!=pos )
					Identifiant = Identifiant.Substring( 0 , pos );
			}

			// The credentials are bound to the host of CommApiUrl as it is when the instance is
			// built.
			_CommApiCall.SetCredentials( new Uri( CommApiUrl ).Host , Identifiant , MotDePasse );
		}

		/// <summary>
		/// Retourne le nombre de crédit SMS restant sur le compte.
		/// </summary>
		/// <returns>Le nombre de crédit SMS</returns>
		public int GetSoldeSMS(ContexteMetier ContexteMetier)
		{
			// Stays "0" when the call fails with anything other than a WebException, so the
			// balance then reads 0.
			string reponse = "0";

			try {
				//on créer la requête vers l'API Comm-Api
				reponse = _CommApiCall.DownloadString( CommApiUrl + "/api/obtenirSoldeSMS.php" );
			}
			catch( Exception ex ) {
				// Only a 500 response with a non-empty body becomes a new exception whose message
				// is that body. Any other WebException is rethrown unchanged.
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			// A non-numeric body throws FormatException here.
			return Convert.ToInt32( reponse );
		}

		/// <summary>
		/// Retourne la chaine de caractère du relevé d'utilisation.
		/// </summary>
		/// <returns>Chaine de caractère HTML représentant le relevé d'utilisation.</returns>
		public string GetReleveUtilisation(ContexteMetier ContexteMetier , DateTime DateRef)
		{
			//on assigne les paramètres
			NameValueCollection UrlEncoder = new NameValueCollection();
			UrlEncoder.Add( "date" , string.Format( "{0:yyyy-MM-dd}" , DateRef ) );
			UrlEncoder.Add( "format" , "HTML" );

			//on créer la requête vers l'API
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/obtenirReleveUtilisation.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			//on retourne le flux de la requête
			return System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
		}

		/// <summary>
		/// On soumet un travail à l'API.
		/// </summary>
		/// <returns>Le travail</returns>
		public Travail SetEnvoiPublicPostage(ContexteMetier ContexteMetier , string Titre , string Corp , StringBuilder PublicPostage, bool EnvoiAuto = false)
		{
			//on créer la requête vers l'API Comm-Api
			NameValueCollection UrlEncoder = new NameValueCollection();

			//on s'assure que tous les charactères sont utilisables par comm-api
			System.Text.StringBuilder corps = new System.Text.StringBuilder();
			// Only the body and the recipients go through ConvertChar. The title is sent as given.
			// ConvertChar keeps è, é, ê, à, â, î, ô and û, which ConvertCharFULL removes.
			for( int i = 0; i < Corp.Length ; i++ ) {
				corps.Append( ConvertChar( Corp[i] ) );
			}
			System.Text.StringBuilder publicpostage = new System.Text.StringBuilder();
			for( int i = 0; i < PublicPostage.Length ; i++ ) {
				publicpostage.Append( ConvertChar( PublicPostage[i] ) );
			}

			UrlEncoder.Add( "message_type" , ((int)TypeMessage.SMS).ToString() );
			UrlEncoder.Add( "message_titre" , Titre );
			UrlEncoder.Add( "message_sujet" , "" );
			UrlEncoder.Add( "message_corps" , corps.ToString() );
			// Every job is sent flagged as advertising, and envoyer is "1" only with EnvoiAuto.
			UrlEncoder.Add( "message_publicite" , "1" );
			UrlEncoder.Add( "envoyer" , EnvoiAuto ? "1" : "0" );
			UrlEncoder.Add( "destinataires" , publicpostage.ToString() );

			//on soumet la requête et on réceptionne la réponse
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/creerEnvoi.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			//on retourne le travail soumis à l'API
			var retour = System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
			// The body is read as a single Travail in JSON, the same shape the planning,
			// cancelling and lookup calls return.
			var json = SerializableJSON<Travail>.LoadFromJSON( retour );
			return json;
		}

		/// <summary>
		/// Retourne un 'char' convertie en un 'string'
		/// </summary>
		/// <returns>Un 'string' du 'char' en argument</returns>
		private static string ConvertChar( char Char )
		{
			// '$' gives "USD" and 'æ' gives "ae", so the output can be longer than the input.
			// Characters not listed pass through unchanged.
			switch( Char ) {
				case 'ë': 					return "e";
				case 'á': case 'ã': case 'ä': case 'å': 	return "a";
				case 'ì': case 'í': case 'ï': 	return "i";
				case 'ò': case 'ó': case 'õ': case 'ö' : 	return "o";
				case 'ú': case 'ü': 			return "u";
				case 'ÿ': 					return "y";
				case 'ç': 					return "c";
				case 'æ': 					return "ae";
				case 'Ë': 					return "E";
				case 'Á': case 'Ä': case 'Å': 	return "A";
				case 'Ì': case 'Í': case 'Ï': 	return "I";
				case 'Ò': case 'Ó': case 'Õ': case 'Ö' : 	return "O";
				case 'Ù': case 'Ü': 			return "u";
				case 'Ý': 					return "Y";
				case 'Ç': 					return "C";
				case 'Æ': 					return "AE";
				case '$':						return "USD";
				default: 									return Char.ToString();
			}
		}

		/// <summary>
		/// Retourne un 'char' convertie en un 'string' SANS ACCENT
		/// </summary>
		/// <returns>Un 'string' du 'char' en argument</returns>
		private static string ConvertCharFULL( char Char )
		{
			// Covers the grave, acute, circumflex and diaeresis forms as well. Used for the sender
			// name, which must carry no accent at all.
			switch( Char ) {
				case 'è':
				case 'é':
				case 'ê':
				case 'ë':
					return "e";
				case 'à':
				case 'á':
				case 'â':
				case 'ã':
				case 'ä':
				case 'å':
					return "a";
				case 'ì':
				case 'í':
				case 'î':
				case 'ï':
					return "i";
				case 'ò':
				case 'ó':
				case 'ô':
				case 'õ':
				case 'ö':
					return "o";
				case 'ù':
				case 'ú':
				case 'û':
				case 'ü':
					return "u";
				case 'ÿ':
					return "y";
				case 'ç':
					return "c";
				case 'æ':
					return "ae";
				case 'È':
				case 'É':
				case 'Ê':
				case 'Ë':
					return "E";
				case 'À':
				case 'Á':
				case 'Â':
				case 'Ä':
				case 'Å':
					return "A";
				case 'Ì':
				case 'Í':
				case 'Î':
				case 'Ï':
					return "I";
				case 'Ò':
				case 'Ó':
				case 'Õ':
				case 'Ö':
					return "O";
				case 'Ù':
				case 'Ú':
				case 'Û':
				case 'Ü':
					return "u";
				case 'Ý':
					return "Y";
				case 'Ç':
					return "C";
				case 'Æ':
					return "AE";
				case '$':
					return "USD";
				default:
					return Char.ToString();
			}
		}

		/// <summary>
		/// Enleve tout les accents d un string
		/// </summary>
		private string ConvertSansAccent( string chaine )
		{
			System.Text.StringBuilder destinationsSansAccent = new System.Text.StringBuilder();
			for( int i = 0; i < chaine.Length ; i++ ) {
				destinationsSansAccent.Append( ConvertCharFULL( chaine[i] ) );
			}
			return destinationsSansAccent.ToString();
		}

		/// <summary>
		/// On doit planifier un travail à l'API.
		/// </summary>
		/// <returns>Le travail</returns>
		public Travail SetPlanifierEnvoi(ContexteMetier ContexteMetier , int id_travail)
		{
			//on créer la requête vers l'API
			NameValueCollection UrlEncoder = new NameValueCollection();

			UrlEncoder.Add( "id_travail" , id_travail.ToString() );

			//on soumet la requête et on réceptionne la réponse
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/planifierEnvoi.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			//on retourne le travail soumis à l'API
			var retour = System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
			var json = SerializableJSON<Travail>.LoadFromJSON( retour );
			return json;
		}

		/// <summary>
		/// On veut annuler un travail à l'API.
		/// </summary>
		/// <returns>Le travail</returns>
		public Travail SetAnnulerEnvoi(ContexteMetier ContexteMetier , int id_travail)
		{
			//on créer la requête vers l'API
			NameValueCollection UrlEncoder = new NameValueCollection();

			UrlEncoder.Add( "id_travail" , id_travail.ToString() );

			//on soumet la requête et on réceptionne la réponse
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/annulerEnvoi.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			//on retourne le travail soumis à l'API
			var retour = System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
			var json = SerializableJSON<Travail>.LoadFromJSON( retour );
			return json;
		}

		/// <summary>
		/// On veut recevoir l'état d'un travail à l'API.
		/// </summary>
		/// <returns>Le travail</returns>
		public Travail SetObtenirTravail(ContexteMetier ContexteMetier , int id_travail)
		{
			//on créer la requête vers l'API
			NameValueCollection UrlEncoder = new NameValueCollection();

			UrlEncoder.Add( "id_travail" , id_travail.ToString() );

			//on soumet la requête et on réceptionne la réponse
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/obtenirTravail.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			//on retourne le travail soumis à l'API
			var retour = System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
			var json = SerializableJSON<Travail>.LoadFromJSON( retour );
			return json;
		}

		/// <summary>
		/// On recoit les travail à l'API selon leur date.
		/// </summary>
		/// <returns>Le travail</returns>
		public List<Travail> GetObtenirHistorique(ContexteMetier ContexteMetier , DateTime datedebut , DateTime datefin)
		{
			//on créer la requête vers l'API
			NameValueCollection UrlEncoder = new NameValueCollection();

			UrlEncoder.Add( "date_debut" , string.Format( "{0:yyyy-MM-dd}" , datedebut ) );
			UrlEncoder.Add( "date_fin" , string.Format( "{0:yyyy-MM-dd}" , datefin ) );

			//on soumet la requête et on réceptionne la réponse
			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/obtenirHistorique.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			List<Travail> retour = new List<Travail>();

			//on retourne le travail soumis à l'API
			var flux = System.Text.Encoding.UTF8.GetString( reponse , 0 , reponse.Length );
			// Brackets and newlines become spaces before splitting on commas, so "[12,\n34]"
			// yields the ids 12 and 34, and "[]" yields none.
			foreach( string line in flux.Replace( '\n' , ' ' ).Replace( '[' , ' ' ).Replace( ']' , ' ' ).Split( ',' ) ) {

				string id_travail = line.Trim( '\n' ).Trim();
				if( id_travail != "" ) {
					// This sends one obtenirTravail request per id. A non-numeric entry throws
					// FormatException and the whole list is lost.
					retour.Add( SetObtenirTravail( ContexteMetier , Convert.ToInt32( id_travail ) ) );
				}
			}
			return retour;
		}

		/// <summary>
		/// Retourne le nombre d'adresse invalide tout en remplissant la liste passée en argument
		/// </summary>
		public int GetAdressesInvalidesSMS(ContexteMetier ContexteMetier , int id_travail , List<AdresseInvalide> AdresseInvalides)
		{
			string reponse = "0";

			try {
				//on créer la requête vers l'API Comm-Api
				NameValueCollection UrlEncoder = new NameValueCollection();

				UrlEncoder.Add( "id_travail" , id_travail.ToString() );

				var donnees = _CommApiCall.UploadValues( CommApiUrl + "/api/obtenirAdressesInvalides.php" , UrlEncoder );

				reponse = System.Text.Encoding.UTF8.GetString( donnees , 0 , donnees.Length );

				//on teste si on a eu de la broder sur le retour
				if( reponse.IndexOf( ';' ) >= 0 ) {
					string[] splitLine = reponse.Split( '\n' );

					reponse = "0";
					// The first line (header) and the last line are skipped. For
					// "t;p;c\n06;FR;2\n" the split gives three items, so only "06;FR;2" is read,
					// as EchecPermanent.
					for( int i = 1 ; i < splitLine.Length-1 ; i++ ) {

						string[] newAdresse = splitLine[i].Split( ';' );

						// Lines with fewer than three fields are neither added nor counted.
						if( newAdresse.Length >= 3 ) {

							AdresseInvalide address = new AdresseInvalide();
							address.Tel = newAdresse[0];
							address.PTT = newAdresse[1];

							// A missing or unreadable code stays -1 and falls to Inconnue.
							int id = -1;
							try {
								id = Convert.ToInt32( newAdresse[2] );
							}
							catch { }
							switch( id ) {
								case 2: { address.CodeDeRetour = CodeDeRetour.EchecPermanent; break; }
								case 0: { address.CodeDeRetour = CodeDeRetour.Bloquer; break; }
								case 16: { address.CodeDeRetour = CodeDeRetour.EchecTemporaire; break; }
								default: { address.CodeDeRetour = CodeDeRetour.Inconnue; break; }
							}
							AdresseInvalides.Add( address );
							// The count is kept as a string so the common return at the end
							// handles it.
							reponse = ( Convert.ToInt32( reponse ) + 1 ).ToString();
						}
					}
				}
				else if( reponse == "" )
					reponse = "0";
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}

			// This returns -1 when reponse is not a number, for example a body that has no ';' and
			// is not numeric.
			int retour = -1;
			try { retour = Convert.ToInt32( reponse ); }
			catch { }

			return retour;
		}


		/// <summary>
		/// Change l'expediteur d'un compte.
		/// </summary>
		public void SetExpediteur(ContexteMetier ContexteMetier , string Expediteur)
		{
			NameValueCollection UrlEncoder = new NameValueCollection();

			// The sender name is stripped of every accent handled by ConvertCharFULL before
			// sending.
			UrlEncoder.Add( "expediteur" , ConvertSansAccent( Expediteur ) );

			byte[] reponse = new byte[0];

			try {
				reponse = _CommApiCall.UploadValues( CommApiUrl + "/api/changerExpediteur.php" , UrlEncoder );
			}
			catch( Exception ex ) {
				var webException = ex as WebException;
				if( webException != null ) {
					var response = webException.Response as HttpWebResponse;
					var responseIsValid = response != null &&
						response.StatusCode == HttpStatusCode.InternalServerError;

					//on teste si on a eu de la broder sur le retour
					string message = null;
					if( responseIsValid ) {
						using( var stream = new StreamReader( response.GetResponseStream() ) ) {
							message = stream.ReadToEnd();
							if( message.Length > 0 )
								ex = new Exception( message );
						}
					}

					throw ex;
				}
			}
		}
	}
}
