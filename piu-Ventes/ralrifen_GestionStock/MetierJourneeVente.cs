/*
 * Loads or prepares the sale day (an entvte row) of one store and till, then caches beside it the
 * store's price-entry flag, every groupe_taxe row and every reglement row that is not quarantined.
 * Both static entry points fill the record through the inherited Load and then call _Charger. Tax
 * and payment lookups depend on that call, because _Taxes and Reglements stay empty until it runs.
 * The tax getters read a cached row by column position and replace database nulls with a default.
 * MetierMagasin reads a single flag from the magasin row.
 */
using System;
using System.Collections.Generic;
using evroBex;
using LoadResources;
using RenviNex;
using RepCommon;
using RepMetier;

namespace ralrifen_GestionStock
{
    // Journée de vente d'une caisse d'un magasin (table entvte), avec les taxes et les modes de règlement du jour.
    public class MetierJourneeVente : CMetier
    {
        /// <summary>
        /// One payment method as read from the reglement table, stored in Reglements under its
        /// trimmed type code.
        /// </summary>
        internal class Reglement
        {
            public long No;
            public string Type;
            public ComportementReglement Comportement;
        }

        TClassTable _EntVte;
        public MetierMagasin _MetierMagasin;
        // Ventes venues d'une autre caisse : pas de lecture des bons et cartes du client.
        public bool Importation;
        /// <summary>
        /// Keyed by no_groupe_taxe. Each value holds the six columns in SELECT order (0
        /// no_groupe_taxe, 1 taxe1, 2 taxe1_1, 3 taxe1_2, 4 taxe2, 5 code_tva), and _Taxe indexes
        /// by exactly these positions.
        /// </summary>
        readonly Dictionary<long, object[]> _Taxes = new Dictionary<long, object[]>();
        /// <summary>
        /// The key is the trimmed type_reg, compared ignoring case, so "ES" and "es" find the same
        /// entry. A later row with the same code replaces the earlier one.
        /// </summary>
        internal readonly Dictionary<string, Reglement> Reglements = new Dictionary<string, Reglement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The single table returned is also kept in _EntVte, which every getter below reads.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _EntVte = new TClassTable(Parent, new TRefTable("entvte"), ContexteCMetier);
            return new[] { _EntVte };
        }

        // Journée du magasin et de la caisse à cette date ; créée (non sauvegardée) si Creation, sinon null quand elle n'existe pas.
        public static MetierJourneeVente AutoCreateVente(ContexteMetier ctx, DateTime DateVte, long NoMagasin, short Caisse, bool Creation, bool Importation)
        {
            MetierJourneeVente jv = new MetierJourneeVente { Importation = Importation };
            // Quarantined days are excluded from the match. The date goes through
            // StringSQL.FormatSQLDate, and store and till are inlined as numbers.
            if (!jv.Load(ctx, new ChampWhere("entvte", $"no_magasin = {NoMagasin} AND date_vte = '{StringSQL.FormatSQLDate(DateVte)}' AND caisse = {Caisse} AND quarantaine = 0")))
            {
                if (!Creation)
                    return null;
                // No live day matched, so the key columns are set on the unsaved record. _Charger
                // needs no_magasin from it to load the store.
                jv._EntVte["no_magasin"] = NoMagasin;
                jv._EntVte["date_vte"] = DateVte.Date;
                jv._EntVte["caisse"] = (int)Caisse;
                jv._EntVte["quarantaine"] = 0;
            }
            // Runs both for a day that was found and for a new one, so the caches are always
            // filled before the object is returned.
            jv._Charger(ctx);
            return jv;
        }

        /// <summary>
        /// Looks the day up by primary key, quarantined or not. Importation keeps its default
        /// false, and the method gives null when no row matches.
        /// </summary>
        internal static MetierJourneeVente Load(ContexteMetier ctx, long NoEntVte)
        {
            MetierJourneeVente jv = new MetierJourneeVente();
            if (!jv.Load(ctx, new ChampWhere("entvte", "no_entvte = " + NoEntVte)))
                return null;
            jv._Charger(ctx);
            return jv;
        }

        void _Charger(ContexteMetier ctx)
        {
            _MetierMagasin = MetierMagasin.Load(ctx, GetEntVteNoMagasin());
            // GetValues copies all six columns into v. A repeated group number would overwrite the
            // earlier entry.
            ctx.SQLReader("SELECT no_groupe_taxe, taxe1, taxe1_1, taxe1_2, taxe2, code_tva FROM groupe_taxe", d =>
            {
                object[] v = new object[6];
                d.DataReader.GetValues(v);
                _Taxes[d.DataReader.GetInt64(0)] = v;
            });
            // Only payment methods with quarantaine = 0 are loaded, so a quarantined type code is
            // absent from Reglements.
            ctx.SQLReader("SELECT no_reglement, type_reg, comportement FROM reglement WHERE quarantaine = 0", d =>
                Reglements[d.DataReader.GetString(1).Trim()] = new Reglement { No = d.DataReader.GetInt64(0), Type = d.DataReader.GetString(1).Trim(), Comportement = (ComportementReglement)d.DataReader.GetInt32(2) });
        }

        public MetierDebit CreateDebit(ContexteMetier ctx, long NoVendeur, bool Importation)
        {
            return new MetierDebit(this, NoVendeur, Importation);
        }

        public long? GetEntVteNo()
        {
            return (long?)_EntVte["no_entvte"];
        }

        public long GetEntVteNoMagasin()
        {
            return Convert.ToInt64(_EntVte["no_magasin"]);
        }

        public DateTime GetEntVteDateVte()
        {
            return Convert.ToDateTime(_EntVte["date_vte"]);
        }

        /// <summary>
        /// An unknown group throws LException rather than returning a default. DBNull becomes null
        /// so that each getter can apply its own fallback with ??.
        /// </summary>
        object _Taxe(long NoGroupe, int i)
        {
            object[] v;
            if (!_Taxes.TryGetValue(NoGroupe, out v))
                throw new LException("Groupe de taxe {0} inconnu", NoGroupe);
            return v[i] is DBNull ? null : v[i];
        }

        // Coefficient TTC/HT du groupe de taxe (1,20 pour 20 %).
        public decimal GetTaxe(long NoGroupe) => Convert.ToDecimal(_Taxe(NoGroupe, 1) ?? 1m);
        /// <summary>
        /// A null rate column gives 0 here and in the two getters below. GetTaxe instead falls back
        /// to 1, the coefficient for no tax.
        /// </summary>
        public decimal GetTaxe1(long NoGroupe) => Convert.ToDecimal(_Taxe(NoGroupe, 2) ?? 0m);
        public decimal GetTaxe1_2(long NoGroupe) => Convert.ToDecimal(_Taxe(NoGroupe, 3) ?? 0m);
        public decimal GetTaxe2(long NoGroupe) => Convert.ToDecimal(_Taxe(NoGroupe, 4) ?? 0m);
        /// <summary>
        /// A null code_tva becomes null here, and Convert.ToString turns that into an empty string.
        /// </summary>
        public string GetCodeTva(long NoGroupe) => Convert.ToString(_Taxe(NoGroupe, 5));
    }

    // Magasin d'une journée de vente.
    public class MetierMagasin
    {
        public long No;
        bool _EnPvht;

        public static MetierMagasin Load(ContexteMetier ctx, long NoMagasin)
        {
            MetierMagasin m = new MetierMagasin { No = NoMagasin };
            // A null result from the query counts as false, which means prices entered with tax.
            m._EnPvht = Convert.ToBoolean(ctx.SQLReader("SELECT enpvht FROM magasin WHERE no_magasin = " + NoMagasin) ?? false);
            return m;
        }

        // Le magasin saisit ses prix hors taxes.
        public bool GetMagasinEnPvht()
        {
            return _EnPvht;
        }
    }
}
