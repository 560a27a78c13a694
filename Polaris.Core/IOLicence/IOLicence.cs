using System;
using TemplateObjet;

namespace IOLicence
{
    [Flags]
    public enum CSTRights : long
    {
        Aucun = 0,
        ACCESS_NEEDED = 1,
        CST_DROIT_LECTURE = 2,
        CST_DROIT_CREATION = 4,
        CST_DROIT_ENLEVER = 8,
    }

    [Flags]
    public enum IOLicenceOptions
    {
        Aucune = 0,
        OptionPolarisV2 = 1,
    }

    // Droits d'un profil : masque de CSTRights.
    public class Rights
    {
        public CSTRights Masque;

        public bool ContainsAll(CSTRights Droits)
        {
            return (Masque & Droits) == Droits;
        }
    }

    // Données d'une licence, lues dans le fichier de licence. Une licence vide (sans fichier) n'accorde rien :
    // aucun magasin, aucun droit.
    public class IOLicence : SerializableXml<IOLicence>
    {
        public string LicenceID = "";
        public string Passphrase = "";
        public int Magasins;
        public int NUR;
        public CSTRights Droits;
        public IOLicenceOptions Options;
    }
}
