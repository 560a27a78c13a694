/*
 * Builds the label printing options from the profile parameters. Each flag is an integer
 * etq_conf_* value, where any non-zero value means yes. The sheet options are bits chosen by
 * position in a name list. The sort order comes from the comma-separated etq_conf_sort. StringTri
 * writes the sort back in the same format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using norroZo.Parametre;
using RepCommon;
using TemplateObjet.ParamsControl;

namespace EditionsSpec.Etiquettes
{
    // Options d'édition des étiquettes, lues dans les paramètres etq_conf_* du profil.
    public class ParamsEtiqEdit
    {
        public bool CutAtMarque;
        public bool CutAtMagasin;
        public bool SoldePromotion;
        public PlancheEtiquettesOptions PlancheOptions;
        public string PrepaMsg = "";
        public string SendPrepaToSpecificMag;
        private List<SortEtiquettesAttribute> _Tri = new List<SortEtiquettesAttribute>();

        public ParamsEtiqEdit(IParamsValues Params)
        {
            // With null Params, every flag reads false.
            Func<string, bool> oui = n => Params != null && Params.GetInt32("etq_conf_" + n) != 0;
            CutAtMarque = oui("cutmarque");
            CutAtMagasin = oui("cutmagasin");
            SoldePromotion = oui("autosolde");
            // The name at index i sets bit 1 << i, so "ordre_bl" gives 2 and "nopage" gives 64;
            // reordering this array changes the bits.
            string[] noms = { "intercalaire", "ordre_bl", "imoney", "nocb", "no2ndprice", "sp", "nopage" };
            for (int i = 0; i < noms.Length; i++)
                if (oui(noms[i]))
                    PlancheOptions |= (PlancheEtiquettesOptions)(1 << i);
            // The sort string is only read when Params is a MetierParametre; otherwise it stays ""
            // and the default order applies.
            MetierParametre p = Params as MetierParametre;
            string tri = p == null ? "" : p.GetString("etq_conf_sort");
            // Names that Parse does not know are dropped: "prix,xyz,magasin" gives prix then
            // magasin. Duplicate names are kept.
            _Tri = tri == "" ? SortEtiquettesAttribute.TriNormal().ToList()
                : tri.Split(',').Select(SortEtiquettesAttribute.Parse).Where(t => t != null).ToList();
        }

        // Critères de tri cochés, dans leur ordre.
        public void SetField(IList Champs)
        {
            // Items that are not SortEtiquettesAttribute are skipped.
            _Tri = Champs.OfType<SortEtiquettesAttribute>().ToList();
        }

        public IList GetFields()
        {
            // Returns a copy, so changing the array does not change the stored order.
            return _Tri.ToArray();
        }

        public string StringTri
        {
            get { return string.Join(",", _Tri.Select(t => t.Champ)); }
        }

        // Critère à chaque changement duquel une étiquette intercalaire est insérée (le premier du tri) ; "" sans intercalaires.
        public string StringIntercalaire
        {
            get { return (PlancheOptions & PlancheEtiquettesOptions.InterCalaire) != 0 && _Tri.Count > 0 ? _Tri[0].Champ : ""; }
        }
    }
}
