using System;

namespace norroZo.Core
{
    public class AppDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Titre de l'application pour le launcher
        /// </summary>
        public string Title;
        /// <summary>
        /// Description de l'application pour le launcher
        /// </summary>
        public string Description;
        /// <summary>
        /// Application spécifiée du profil
        /// L'application est accessible que pour l'utilisateur associé à l'accès apllicatif
        /// </summary>
        public bool UseProfil;
        /// <summary>
        /// URL de base dont le serveur Http va servir les fichiers de l'application
        /// </summary>
        public string Path;

        /// <summary>
        /// Liste des API accordés par cette application (tel qu'on l'aura définit dans WebApiRightList)
        /// </summary>
        public string WebApiList
        {
            // Entries are joined with a bare comma and no spaces, in the set's enumeration order,
            // so "a, b" read back becomes "a,b".
            get
            {
                return string.Join(",", WebApiGranted);
            }
            set
            {
                // The setter replaces the whole set. Entries are trimmed, blanks are dropped and
                // duplicates collapse, so " a, ,b,a" gives {a, b}. A null value throws on Split.
                this.WebApiGranted.Clear();
                foreach (string strId in value.Split(','))
                {
                    string id = strId.Trim();
                    if (id != "")
                    {
                        this.WebApiGranted.Add(id);
                    }
                }
            }
        }


        /// <summary>
        /// Liste des api cochés par cette application
        /// </summary>
        public System.Collections.Generic.HashSet<string> WebApiGranted = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Chemin d'association (ce n'est pas une URL complete mais une indication du chemin dédié à l'association vers l'application cible)
        /// </summary>
        public string BindPath = "/#/bind/{pincode}";

        /// <summary>
        /// Drapeau retsrisctif selon les options de licences descactivés (provoqe un refus de pairage ou de connexion par code PIN si l'option de licence est désactivée)
        /// </summary>
        public IOLicence.IOLicenceOptions Licence = IOLicence.IOLicenceOptions.OptionPolarisV2;
    }
}
