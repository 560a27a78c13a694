using System;
using System.Windows.Forms;

namespace Listes
{
    // Une cellule d'une ligne de BListView : la donnée, son texte et sa case à cocher.
    public class BListViewModule
    {
        public object donnee;
        public string Text;
        public CheckState Check = CheckState.Unchecked;
        public int Apparence;       // style (BStyle) de la cellule

        public BListViewModule(object donnee)
        {
            this.donnee = donnee;
            Text = Convert.ToString(donnee);
        }
    }
}
