using RenviNex;
using RenviNex.Utilitaire.TacheCron;
using RenviNex.Utilitaire.TacheCron.PlugIns;
using RepClient;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Une tache ayant des paramètres spécifiques
    /// (Permet de valider le type des arguments
    /// et qu'ils soient passé correctement)
    /// </summary>
    public abstract class CronTacheWithArgs<TypeConf> : CronTache
        where TypeConf : TemplateObjet.SerializableXml<TypeConf>, new()
    {
        /// <summary>
        /// L'objet permettant de stocker temporairement la configuration
        /// Normalement NE DOIT PAS être <value>Null</value>, utiliser
        /// <c>new TypeConf()</c> dans le contructeur dérivé.
        /// </summary>
        protected TypeConf _Configuration;

        public override string Config
        {
            get
            {
                // Throws if _Configuration was never set.
                return _Configuration.ToXml();
            }
            set
            {
                // An empty string gives a fresh default configuration instead of parsing; a null
                // value throws on Length.
                if (value.Length > 0)
                    _Configuration = TemplateObjet.SerializableXml<TypeConf>.LoadFromXML(value);
                else
                    _Configuration = new TypeConf();
            }
        }
    }
}
