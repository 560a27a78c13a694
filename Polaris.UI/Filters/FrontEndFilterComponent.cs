using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LienSGBDM;
using Parametre;

namespace Filters
{
    // Filtre des écrans : celui de l'utilisateur connecté (restriction de son profil comprise) sur la base du poste.
    public class FrontEndFilterComponent : UserFilterComponent
    {
        public FrontEndFilterComponent()
            : base(SGBDM.ListeConnexions, CurrentUser.Params, "")
        {
        }

        // Le filtre et ses composants, par nom ("" pour lui-même).
        public Dictionary<string, FilterComponent> FilterComponents
        {
            get
            {
                Dictionary<string, FilterComponent> res = new Dictionary<string, FilterComponent> { { "", this } };
                foreach (FilterComponent c in GetFilterComponentsList())
                    res[res.Count.ToString()] = c;
                return res;
            }
        }

        // Vide la catégorie : rien n'est retenu tant qu'Include n'y ajoute rien.
        public void ExcludeAll(string Categorie)
        {
            Modifie(Categorie, f => f.Elements("v").Remove());
        }

        // Retient les valeurs dans la catégorie (dates en aaaa-mm-jj).
        public void Include(string Categorie, params object[] Valeurs)
        {
            Modifie(Categorie, f => f.Add(Valeurs.Select(v => new XElement("v", new XAttribute("mode", "Include"),
                v is System.DateTime ? RepCommon.StringSQL.FormatSQLDate((System.DateTime)v) : System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))));
        }

        private void Modifie(string Categorie, System.Action<XElement> Action)
        {
            XElement racine = XMLFilter == "" ? new XElement("filters") : XElement.Parse(XMLFilter);
            XElement f = racine.Elements("filter").FirstOrDefault(e => (string)e.Attribute("name") == Categorie);
            if (f == null)
                racine.Add(f = new XElement("filter", new XAttribute("name", Categorie)));
            Action(f);
            XMLFilter = racine.ToString(SaveOptions.DisableFormatting);
        }
    }
}
