using System;
using System.Collections.Generic;
using ralrifen_GestionStock;
using RenviNex;

namespace ralrifen_Clients
{
    // Carte prépayée (table cpcarte) : son solde se vend, se recharge et sert au paiement.
    public class MetierCPCarte
    {
        public long No;
        public string Code;
        public decimal Valeur;
        public decimal ValeurMax;
        public long? NoMembre;
        public long? NoMagasin;
        // Valeur chargée par la vente de la carte.
        public decimal? ValeurVendue;

        internal static List<MetierCPCarte> Load(ContexteMetier ctx, string Where)
        {
            List<MetierCPCarte> l = new List<MetierCPCarte>();
            // Where is appended as raw SQL. Cards in quarantine are skipped.
            ctx.SQLReader("SELECT cp.no_cpcarte, c.code, cp.valeur, cp.valeur_max, cp.no_membre, cp.no_magasin FROM cpcarte AS cp JOIN code AS c USING(no_code) WHERE cp.quarantaine = 0 AND " + Where, d =>
            {
                var r = d.DataReader;
                l.Add(new MetierCPCarte { No = r.GetInt64(0), Code = r.GetString(1).Trim(), Valeur = r.GetDecimal(2), ValeurMax = r.GetDecimal(3),
                    NoMembre = r.IsDBNull(4) ? (long?)null : r.GetInt64(4), NoMagasin = r.IsDBNull(5) ? (long?)null : r.GetInt64(5) });
            });
            return l;
        }

        public static MetierCPCarte LoadFromCode(ContexteMetier ctx, string Code)
        {
            // The code is trimmed and its quotes are doubled. Returns the first row read, or null
            // if none matches.
            List<MetierCPCarte> l = Load(ctx, $"c.code = '{Code.Trim().Replace("'", "''")}'");
            return l.Count > 0 ? l[0] : null;
        }

        public long? GetCPCarteNoMembre()
        {
            return NoMembre;
        }

        public void SetCPCarteValeur(decimal Valeur)
        {
            // Only ValeurVendue changes here. The stored valeur is raised by it when the selling
            // ticket is created.
            ValeurVendue = Valeur;
        }
    }

    // Bons utilisables d'un client.
    public class ListeBons : List<MetierBon>
    {
    }

    // Acomptes versés et non encore déduits par un client.
    public class EnComptes
    {
        public decimal Acomptes;
    }

    // Ticket récent d'un client.
    public class Recent
    {
        public long No_LigVte;
        public DateTime DateVte;
        public decimal Total;
    }
}
