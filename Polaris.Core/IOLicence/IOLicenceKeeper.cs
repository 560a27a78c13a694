namespace IOLicence
{
    // Licence de l'installation : celle du fichier de licence s'il existe, sinon aucune (Licence == null).
    // NUR (numéro du réplicateur) : celui de la licence, sinon celui des réglages du programme.
    public class IOLicenceKeeper
    {
        public readonly IOLicence Licence;
        public readonly int NUR;

        public IOLicenceKeeper(string FichierLicence, int NURInstallation)
        {
            Licence = Service.LicenceFile.Lire(FichierLicence);
            NUR = Licence != null ? Licence.NUR : NURInstallation;
        }
    }
}
