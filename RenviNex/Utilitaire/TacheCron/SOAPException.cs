using System;

namespace RenviNex.Utilitaire.TacheCron
{
	/// <summary>
	/// Description résumée de SOAPException.
	/// </summary>
	public class SOAPException :System.Exception
	{
		/// <summary>
		/// Constructeur.
		/// </summary>
        /// <param name="Erreur">L'erreur à envoyer.</param>
		public SOAPException(string Erreur):base (Erreur)
		{
		}
	}
}
