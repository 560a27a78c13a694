using System;
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    // Comportements locaux du magasin pour la création d'articles, de codes et de prix.
    [Serializable]
    public class LocalComportement
    {
        public bool PlanAchatTempReel;
        public bool GenerationGencod;
        public string MaskGencod = "";
        public bool GenerationScriptGencod;
        public GenerationScriptGencodParams GenerationScriptGencodParams = new GenerationScriptGencodParams();
        public bool GenerationAllArticle;
        public bool GenerationAllPrix;
        public bool CreationPrixCatalogue;
        public string MonnaieDefaut = "";
        public int TailleDecimal = 2;
        public string TaxeDefault = "";
        public int JourDebutSemaine = (int)DayOfWeek.Monday;   // 0 = dimanche, comme EXTRACT(dow)
        public int AlertDurationSec = 5;                       // durée d'affichage des alertes
        public string EvtClient1 = "Evènement 1";             // noms des deux dates d'évènement des clients (membre.date_evt1/2)
        public string EvtClient2 = "Evènement 2";
    }

    [Serializable]
    public class GenerationScriptGencodParams
    {
        public List<ScriptGencod> ScriptGencods = new List<ScriptGencod>();
    }

    // Gencod à créer selon un masque, pour les articles que la requête Filtre ({0} no_critmod, {1} no_libtaille) retient.
    [Serializable]
    public class ScriptGencod
    {
        public string MaskGencod = "";
        public string Filtre = "";
        public bool FiltreALaTaille;
    }
}
