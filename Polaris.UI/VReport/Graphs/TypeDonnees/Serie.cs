using System.Collections.Generic;

namespace VReport.Graphs.TypeDonnees
{
    // Un point d'une série : son libellé sur l'axe des abscisses et sa valeur.
    public class Donnee
    {
        public readonly string Libelle;
        public readonly decimal Valeur;

        public Donnee(string Libelle, decimal Valeur)
        {
            this.Libelle = Libelle;
            this.Valeur = Valeur;
        }
    }

    // Série d'un graphique : nom (légende), format des valeurs, tracé, et ses points dans l'ordre d'ajout.
    public class Serie
    {
        public readonly string Nom;
        public readonly string Format;
        public readonly TypeGraphSerie Type;
        public readonly List<Donnee> Donnees = new List<Donnee>();
        public bool Visible = true;     // tracée, sinon gardée hors du dessin
        public decimal? Total;          // total affiché dans la légende

        public void SetTotal(decimal Total)
        {
            this.Total = Total;
        }

        public Serie(string Nom, string Format, TypeGraphSerie Type = TypeGraphSerie.Lineaire)
        {
            this.Nom = Nom;
            this.Format = Format;
            this.Type = Type;
        }

        public void Add(string Libelle, decimal Valeur)
        {
            Add(new Donnee(Libelle, Valeur));
        }

        public void Add(Donnee Donnee)
        {
            Donnees.Add(Donnee);
        }
    }
}
