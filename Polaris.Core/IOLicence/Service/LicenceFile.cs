using System.IO;

namespace IOLicence.Service
{
    // Fichier de licence : l'IOLicence sérialisée en XML. Sans fichier lisible, pas de licence (null).
    public static class LicenceFile
    {
        public static IOLicence Lire(string Chemin)
        {
            if (string.IsNullOrEmpty(Chemin) || !File.Exists(Chemin))
                return null;
            return IOLicence.LoadFromXML(File.ReadAllText(Chemin));
        }
    }
}
