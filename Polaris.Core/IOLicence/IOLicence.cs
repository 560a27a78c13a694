/*
 * Rights are bit flags in CSTRights. Rights wraps one mask, parses it from profile text and
 * combines masks by OR and AND, while IOLicence holds licence data serializable as XML.
 */
using System;
using TemplateObjet;

namespace IOLicence
{
    /// <summary>
    /// Each right is its own bit, so masks combine with | and &amp;; Tous is the union of all ten.
    /// </summary>
    [Flags]
    public enum CSTRights : long
    {
        Aucun = 0,
        ACCESS_NEEDED = 1,
        CST_DROIT_LECTURE = 2,
        CST_DROIT_CREATION = 4,
        CST_DROIT_ENLEVER = 8,
        ENVOIE_SMS = 16,
        GestionPub = 32,
        SURVOL_PUBLIPOSTAGE = 64,
        MODIFICATION_PUBLIPOSTAGE = 128,
        Mailing_Annuler_Envoi = 256,
        Desabo = 512,
        Tous = ACCESS_NEEDED | CST_DROIT_LECTURE | CST_DROIT_CREATION | CST_DROIT_ENLEVER | ENVOIE_SMS | GestionPub
            | SURVOL_PUBLIPOSTAGE | MODIFICATION_PUBLIPOSTAGE | Mailing_Annuler_Envoi | Desabo,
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

        public Rights()
        {
        }

        public Rights(bool Tous)
        {
            Masque = Tous ? CSTRights.Tous : CSTRights.Aucun;
        }

        // Texte d'un profil : "*" (tous), un masque numérique ou des noms séparés par des virgules ; vide : ParDefaut.
        public static Rights FromString(string Texte, bool ParDefaut)
        {
            if (string.IsNullOrWhiteSpace(Texte))
                return new Rights(ParDefaut);
            if (Texte.Trim() == "*")
                return new Rights(true);
            CSTRights masque;
            // Enum.TryParse ignores case and accepts comma-separated names or a number:
            // "CST_DROIT_LECTURE, ENVOIE_SMS" and "18" both give 2 | 16 = 18. A number is kept as
            // is, even with bits outside Tous.
            if (!Enum.TryParse(Texte, true, out masque))
                throw new FormatException("Droits illisibles : " + Texte);
            return new Rights { Masque = masque };
        }

        public void LogicalOr(Rights Autres)
        {
            Masque |= Autres.Masque;
        }

        public void LogicalAnd(Rights Autres)
        {
            Masque &= Autres.Masque;
        }

        /// <summary>
        /// True only if every requested bit is set: with mask 18, asking 2 is true and asking 6 is
        /// false, since 18 &amp; 6 = 2. Asking Aucun is always true.
        /// </summary>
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
        public string CustomerCode = "";
        public string Name = "";
        public int Magasins;
        public int NUR;
        public CSTRights Droits;
        public IOLicenceOptions Options;
    }
}
