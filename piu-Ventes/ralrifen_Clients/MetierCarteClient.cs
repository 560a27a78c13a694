/*
 * Loads loyalty cards together with their type settings and codes from the carte, membre and
 * typecarte tables, then answers questions about validity, members, floating points and gifts.
 * LoadFromCarteClient applies one filter only, chosen by priority among family, member, card, card
 * code and mail. It reads one row per card, then runs an extra query per card for its codes.
 * LoadMetaCarte must run for a sale date before GetMetaCartNoMembres returns the whole family, and
 * before GetMetaCartePointFlottantRestant returns anything but 0 for that date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenviNex;
using RepCommon;

namespace ralrifen_Clients
{
    // Fonction d'une carte de fidélité (typecarte.actioncarte).
    public enum TypeCarte
    {
        /// <summary>
        /// Read as an int from typecarte.actioncarte; a card with no type gets 0, cCarteSimple,
        /// through COALESCE.
        /// </summary>
        cCarteSimple = 0,
        cCarteAPoint = 1,
        cCarteAPointParJour = 2,
    }

    // Type d'une carte : fonction, points gagnés par unité monétaire, cadeau au seuil de points.
    public class MetierTypeCarteClient
    {
        /// <summary>
        /// Settings per card type, filled by LoadFromCarteClient; missing typecarte columns read as
        /// 0, except MontantCadeau, which stays null.
        /// </summary>
        public class OptionCarte
        {
            public TypeCarte ActionCarte;
            public decimal PointParEuro;
            public int SeuilPoint;
            public decimal? MontantCadeau;
            /// <summary>
            /// Number of months before the sale month from which LoadMetaCarte sums floating
            /// points.
            /// </summary>
            public int NMoisPointFlottant;
        }

        readonly OptionCarte _Option;

        public MetierTypeCarteClient(OptionCarte Option)
        {
            _Option = Option;
        }

        public OptionCarte GetOptionCarte()
        {
            return _Option;
        }
    }

    // Carte de fidélité d'un client (carte, membre, typecarte).
    public class MetierCarteClient
    {
        // Cadeau de fidélité : article en points, ou bon (montant ou pourcentage) remis en chèque.
        public class InfoCadeaux
        {
            public int Point;
            public decimal? Montant;
            public decimal? Pourcentage;
            public bool cheque;
        }

        public class CodeCarte
        {
            public string Code;
        }

        long _NoCarte;
        long? _NoMembre, _NoMagasin, _NoFamille;
        int _Point;
        DateTime? _DateValidite;
        /// <summary>
        /// Filled after the main query, with one list per card.
        /// </summary>
        readonly List<CodeCarte> _Codes = new List<CodeCarte>();
        /// <summary>
        /// Null until LoadMetaCarte runs; GetMetaCartNoMembres then falls back to the card's own
        /// member.
        /// </summary>
        List<long> _NoMembres;
        /// <summary>
        /// Keyed by sale date with the time dropped; LoadMetaCarte overwrites the entry for its
        /// date.
        /// </summary>
        readonly Dictionary<DateTime, int> _PointFlottant = new Dictionary<DateTime, int>();
        public MetierTypeCarteClient MetierTypeCarteClient;

        public static List<MetierCarteClient> LoadFromCarteClient(ContexteMetier ctx, long? No_FamilleClient, long? No_Membre = null, long? No_Carte = null, string CodeCarte = null, string Mail = null)
        {
            // Only the first non-null filter is used: if both No_FamilleClient and No_Membre are
            // given, only the family applies. With every argument null, cards are matched on the
            // member's mail compared case-insensitively, and a null Mail becomes an empty string.
            // Single quotes are doubled so the values fit inside the SQL literals.
            string where = No_FamilleClient != null ? "m.no_familleclient = " + No_FamilleClient
                : No_Membre != null ? "ca.no_membre = " + No_Membre
                : No_Carte != null ? "ca.no_carte = " + No_Carte
                : CodeCarte != null ? $"ca.no_carte IN (SELECT cc.no_carte FROM codecarte AS cc JOIN code AS c USING(no_code) WHERE c.type = 3 AND c.code = '{CodeCarte.Trim().Replace("'", "''")}')"
                : $"lower(m.mail) = lower('{(Mail ?? "").Replace("'", "''")}')";
            List<MetierCarteClient> res = new List<MetierCarteClient>();
            // Left joins keep cards with no member or no type, and quarantined cards are skipped.
            // Rows are ordered by card number, so callers that take the first result get the
            // lowest one.
            ctx.SQLReader($@"SELECT ca.no_carte, ca.no_membre, ca.no_magasin, ca.n_point, ca.date_validite, m.no_familleclient, COALESCE(t.actioncarte, 0),
                COALESCE(t.point_par_euro, 0), COALESCE(t.seuil_point, 0), t.montant_cadeau, COALESCE(t.nmois_pointflottant, 0)
                FROM carte AS ca LEFT JOIN membre AS m USING(no_membre) LEFT JOIN typecarte AS t USING(no_typecarte)
                WHERE ca.quarantaine = 0 AND {where} ORDER BY ca.no_carte", d =>
            {
                var r = d.DataReader;
                res.Add(new MetierCarteClient
                {
                    _NoCarte = r.GetInt64(0),
                    _NoMembre = r.IsDBNull(1) ? (long?)null : r.GetInt64(1),
                    _NoMagasin = r.IsDBNull(2) ? (long?)null : r.GetInt64(2),
                    _Point = r.GetInt32(3),
                    _DateValidite = r.IsDBNull(4) ? (DateTime?)null : r.GetDateTime(4),
                    _NoFamille = r.IsDBNull(5) ? (long?)null : r.GetInt64(5),
                    MetierTypeCarteClient = new MetierTypeCarteClient(new MetierTypeCarteClient.OptionCarte
                    {
                        ActionCarte = (TypeCarte)r.GetInt32(6),
                        PointParEuro = r.GetDecimal(7),
                        SeuilPoint = r.GetInt32(8),
                        MontantCadeau = r.IsDBNull(9) ? (decimal?)null : r.GetDecimal(9),
                        NMoisPointFlottant = r.GetInt32(10),
                    }),
                });
            });
            // One extra query per loaded card fetches its codes, trimmed.
            foreach (MetierCarteClient c in res)
                c._Codes.AddRange(ctx.SqlQueryListString("SELECT c.code FROM codecarte AS cc JOIN code AS c USING(no_code) WHERE cc.no_carte = " + c._NoCarte).Select(s => new CodeCarte { Code = s.Trim() }));
            return res;
        }

        public static MetierCarteClient LoadFromCarteClient(ContexteMetier ctx, long No_Carte)
        {
            // Looks up by card number alone; returns null when no card matches.
            return LoadFromCarteClient(ctx, null, null, No_Carte).FirstOrDefault();
        }

        public long GetCarteNoCarte() => _NoCarte;
        public long? GetCarteClientNoMembre() => _NoMembre;
        public int GetCartePoint() => _Point;
        public List<CodeCarte> GetCodes() => _Codes;

        public bool IsMembre()
        {
            return _NoMembre != null;
        }

        // Carte non échue à la date de vente.
        public bool IsCarteValide(long NoMagasin, DateTime DateVte)
        {
            // Only the dates are compared, so a card whose validity day is the sale day is still
            // valid at any hour; a card with no validity date is always valid. NoMagasin plays no
            // part in the check.
            return _DateValidite == null || _DateValidite.Value.Date >= DateVte.Date;
        }

        // Cartes valides, valides de ce magasin, et les autres (échues).
        public static void TriDesCartes(ContexteMetier ctx, List<MetierCarteClient> Cartes, out List<MetierCarteClient> CarteValide, out List<MetierCarteClient> CarteMagasin, out List<MetierCarteClient> AutreCarte, long NoMagasin, DateTime DateVte)
        {
            // CarteMagasin is drawn from the valid cards only, and AutreCarte holds the cards that
            // fail the validity check.
            CarteValide = Cartes.Where(c => c.IsCarteValide(NoMagasin, DateVte)).ToList();
            CarteMagasin = CarteValide.Where(c => c._NoMagasin == NoMagasin).ToList();
            AutreCarte = Cartes.Except(CarteValide).ToList();
        }

        // Membres du compte (famille) de la carte et points flottants libres depuis le début de la période à la date de vente.
        public void LoadMetaCarte(ContexteMetier ctx, DateTime DateVte)
        {
            // Without a family, the list holds only the card's own member, or is empty if there is
            // none.
            _NoMembres = _NoFamille == null ? (_NoMembre == null ? new List<long>() : new List<long> { _NoMembre.Value })
                : ctx.SqlQueryListInt64("SELECT no_membre FROM membre WHERE quarantaine = 0 AND no_familleclient = " + _NoFamille);
            // For a sale in month 5 with NMoisPointFlottant 3, debut is the first day of month 2;
            // with 0, it is the first day of the sale month.
            DateTime debut = new DateTime(DateVte.Year, DateVte.Month, 1).AddMonths(-GetOptionCarte().NMoisPointFlottant);
            // Sums the unused floating points (point minus pointconso) of non-quarantined rows
            // created since debut; this is 0 when there are none.
            _PointFlottant[DateVte.Date] = Convert.ToInt32(ctx.SQLReader($"SELECT COALESCE(SUM(point - pointconso), 0) FROM cartepointflottant WHERE quarantaine = 0 AND no_carte = {_NoCarte} AND datecreation >= '{StringSQL.FormatSQLDate(debut)}'"));
        }

        MetierTypeCarteClient.OptionCarte GetOptionCarte() => MetierTypeCarteClient.GetOptionCarte();

        public List<long> GetMetaCartNoMembres()
        {
            // Before LoadMetaCarte this returns only the card's own member, or an empty list.
            return _NoMembres ?? (_NoMembre == null ? new List<long>() : new List<long> { _NoMembre.Value });
        }

        public int GetMetaCartePointFlottantRestant(DateTime DateVte)
        {
            int p;
            // Returns 0 when LoadMetaCarte was not run for that date.
            return _PointFlottant.TryGetValue(DateVte.Date, out p) ? p : 0;
        }

        // Cadeau offert quand les points de la carte atteignent le seuil de son type.
        public List<InfoCadeaux> Cadeaux
        {
            get
            {
                List<InfoCadeaux> l = new List<InfoCadeaux>();
                // With SeuilPoint 100, MontantCadeau 10 and 120 points, this gives one 10 voucher
                // worth 100 points. With a threshold of 0 or no amount, the list is empty, and it
                // never holds more than one gift.
                if (GetOptionCarte().SeuilPoint > 0 && _Point >= GetOptionCarte().SeuilPoint && GetOptionCarte().MontantCadeau != null)
                    l.Add(new InfoCadeaux { Point = GetOptionCarte().SeuilPoint, Montant = GetOptionCarte().MontantCadeau, cheque = true });
                return l;
            }
        }
    }
}
