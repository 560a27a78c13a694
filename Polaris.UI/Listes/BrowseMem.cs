using System;
using System.Collections.Generic;
using System.Linq;
using Browse;

namespace Listes
{
    // Liste d'objets en mémoire (Liste) : une ligne par objet, remplie par AppelLigneParLigne (data[i].donnee de chaque colonne) ;
    // la référence d'une ligne est son objet.
    public class BrowseMem<T> : Browse.Browse
    {
        public delegate void PAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        public event PAppelLigneParLigne AppelLigneParLigne;
        public List<T> Liste = new List<T>();

        public BrowseMem()
        {
            ActiveLecture = false;
        }

        // Une liste en mémoire se remplit de Liste, pas d'une requête.
        public new void GeneListe() => GeneListeNonThread();

        public void GeneListeNonThread()
        {
            List<BListViewItem> lignes = new List<BListViewItem>();
            foreach (T d in Liste ?? new List<T>())
            {
                BListViewItem l = new BListViewItem(Enumerable.Range(0, Math.Max(1, Columns.Count)).Select(i => new BListViewModule(i == 0 ? (object)d : null)).ToArray());
                AppelLigneParLigne?.Invoke(Liste, d, l);
                for (int i = 0; i < l.data.Length; i++)
                {
                    BrowseColumnHeader c = i < Columns.Count ? Columns[i] as BrowseColumnHeader : null;
                    object[] brut = l.data[i].donnee as object[] ?? new[] { l.data[i].donnee };
                    l.data[i].Text = c != null && c.procStyle != null ? c.procStyle(Parametre.CurrentUser.Params, c, brut) : string.Join(" ", brut.Select(o => Convert.ToString(o)));
                    l.SubItems[i].Text = l.data[i].Text;
                }
                lignes.Add(l);
            }
            Remplit(Liste == null ? new List<object>() : Liste.Cast<object>().ToList(), lignes);
        }
    }
}
