using System.ComponentModel;

namespace Clients
{
    // Type d'une adresse (adresses.type_adr).
    public enum TypeAdresses
    {
        /// <summary>
        /// These values are what the column stores, so numbers must not change.
        /// </summary>
        Principale = 0,
        Facturation = 1,
        Livraison = 2
    }

    // Type de client d'une famille (familleclient.type_client).
    public enum TypeClient
    {
        Particulier = 0,
        Professionnel = 1
    }

    // Type de compte d'une famille (familleclient.type_compte).
    public enum TypeCompte
    {
        Comptant = 0,
        /// <summary>
        /// The Description gives the display label.
        /// </summary>
        [Description("En compte")] EnCompte = 1
    }
}
