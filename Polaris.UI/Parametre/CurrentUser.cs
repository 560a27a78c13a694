/*
 * Keeps the connected profile's parameters and stores its screen preferences in one XML file per
 * profile under the user's application data. Every GetParam and SetParam call reloads the file, so
 * there is no cached copy. SetParam removes any entry with the same section and key, appends the
 * new one, and saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TemplateObjet.ParamsControl;

namespace Parametre
{
    // Profil connecté : ses paramètres (Params) et ses préférences d'écran (ConfortParams).
    public static class CurrentUser
    {
        public static IParamsValues Params { get; set; }

        public static string No_Profil
        {
            get { return Params == null ? "" : Params.No_Profil; }
        }

        public static readonly ConfortParams ConfortParams = new ConfortParams();
    }

    // Préférences d'écran du profil, rangées par section et par clé dans un XML propre au profil.
    public class ConfortParams
    {
        public static string Dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Polaris", "Confort");

        private string Fichier
        {
            // Recomputed on every access from the current No_Profil, so changing profile changes
            // the file; profile 12 uses profil_12.xml in Dossier.
            get { return Path.Combine(Dossier, "profil_" + CurrentUser.No_Profil + ".xml"); }
        }

        private XElement Charge()
        {
            // A missing or malformed file reads as an empty confort root; other IO errors
            // propagate to the caller.
            try
            {
                if (File.Exists(Fichier))
                    return XElement.Load(Fichier);
            }
            catch (System.Xml.XmlException)
            {
            }
            return new XElement("confort");
        }

        public object GetParam(string Section, string Cle, object Defaut)
        {
            // The first matching entry wins, and its stored text is returned rather than a value
            // of Defaut's type, so callers must convert it.
            XElement p = Charge().Elements("p").FirstOrDefault(e => (string)e.Attribute("s") == Section && (string)e.Attribute("k") == Cle);
            return p == null ? Defaut : p.Value;
        }

        public void SetParam(string Section, string Cle, object Valeur)
        {
            lock (this)
            {
                XElement x = Charge();
                // Removing before adding keeps exactly one entry per section and key.
                x.Elements("p").Where(e => (string)e.Attribute("s") == Section && (string)e.Attribute("k") == Cle).Remove();
                x.Add(new XElement("p", new XAttribute("s", Section), new XAttribute("k", Cle), Convert.ToString(Valeur)));
                // Creates the folder on the first save.
                Directory.CreateDirectory(Dossier);
                x.Save(Fichier);
            }
        }
    }
}
