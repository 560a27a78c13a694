using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    // Arrondi d'un montant au multiple de Pas : au plus proche, en dessous ou au-dessus ; Pas 0 = pas d'arrondi.
    public class Arrondi : SerializableXml<Arrondi>
    {
        public enum TypeArrondi { Proche, Inferieur, Superieur }

        public decimal Pas;
        public TypeArrondi Type;

        public static Arrondi Empty()
        {
            return new Arrondi();
        }

        public decimal Applique(decimal Montant)
        {
            if (Pas <= 0)
                return Montant;
            decimal n = Montant / Pas;
            n = Type == TypeArrondi.Inferieur ? Math.Floor(n) : Type == TypeArrondi.Superieur ? Math.Ceiling(n) : Math.Round(n, MidpointRounding.AwayFromZero);
            return n * Pas;
        }
    }
}
