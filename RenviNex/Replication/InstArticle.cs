/*
 * Replicates an article row, keyed by store, model criterion and size, into the article table,
 * after first settling its size entry. It finds or creates the matching dispotaille, remaps a size
 * that does not belong to the model's size grid, and queues code and critcode inserts for
 * barcodes. Caches kept in the operation's _EspaceOperation dictionaries are shared by all
 * articles of one operation, so most lookups run once per key and later articles rely on what
 * earlier ones recorded. On insert, AddArticle fills the price columns from incoming values or
 * from prices guessed by the nested GuessPrice. _WriteSql writes child instructions before
 * executing the article, and reuses an existing article's id instead of executing.
 */
using System;
using System.Text;
using RepCommon;
using RepGestionSQL;
using RenviNex.API;
using TemplateObjet.API;
using System.Collections.Generic;
using RepCommon.API.Replication.Requin;
using RenviNex.Wrapper.Article;
using RenviNex.Wrapper.Article.Price;
using RenviNex.Wrapper.Article.Price.Search;
using TemplateObjet.ParamsControl.TypeParametre;
using RepCommon.API.Replication.Requin.Operations;

namespace RenviNex.Replication
{
    /// <summary>
    /// Article instruction built on InstInsToUpdate; _WriteSql ends by setting TypeInstruction to
    /// Update whatever it started as.
    /// </summary>
    public class InstArticle : InstInsToUpdate
    {
        /// <summary>
        /// Guesses a full price set for a new article by running up to four queries in turn and
        /// keeping the first row whose purchase price at column 1 (a_pa_hc, held in PCF) is
        /// non-zero.
        /// </summary>
        public class GuessPrice
        {
            /// <summary>
            /// Scratch values filled by lecture from the last row read; they are only copied to the
            /// public fields by AffectBonPrix once a query has produced a non-zero PCF.
            /// </summary>
            private decimal _temp_PA = decimal.Zero;
            private decimal _temp_PCF = decimal.Zero;
            private decimal _temp_Pamp = decimal.Zero;
            private decimal _temp_PVA = decimal.Zero;
            private decimal _temp_PVAHT = decimal.Zero;
            private decimal _temp_PVB = decimal.Zero;
            private decimal _temp_PVC = decimal.Zero;
            private decimal _temp_PVD = decimal.Zero;
            private decimal _temp_PVE = decimal.Zero;
            private decimal _temp_PVF = decimal.Zero;

            /// <summary>
            /// Result prices read by AddArticle; all stay zero when FindPrice returns false because
            /// Clear resets them.
            /// </summary>
            public decimal PA = decimal.Zero;
            public decimal PCF = decimal.Zero;
            public decimal PVA = decimal.Zero;
            public decimal PVAHT = decimal.Zero;
            public decimal PVB = decimal.Zero;
            public decimal PVC = decimal.Zero;
            public decimal PVD = decimal.Zero;
            public decimal PVE = decimal.Zero;
            public decimal PVF = decimal.Zero;
            public decimal Pamp = decimal.Zero;

            /// <summary>
            /// Returns true and fills the public prices from the first successful query, or clears
            /// them and returns false. noMonnaieR filters stores and movements, noLibTaille only
            /// matters in the multiple-price branch, and noMonnaieDefaut and Round are not read
            /// here.
            /// </summary>
            public bool FindPrice(ContexteMetier ContexteMetier, bool prixMultiple, string noCritmod, string noMagasin, string noLibTaille, string noMonnaieR, string noMonnaieDefaut, int Round)
            {
                // prixMultiple comes from the critmod's pm flag: with it prices are searched for
                // this exact size, without it any size of the criterion will do.
                if (prixMultiple)
                {
                    #region Prix multiple
                    //Chercher d'abord dans les prix actuels
                    StringBuilder queryGetInArticle = new StringBuilder();
                    // Column order matters: lecture reads the ten values by position, so the
                    // aliases are only for readability.
                    queryGetInArticle.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
                    queryGetInArticle.Append("FROM article AS a ");
                    queryGetInArticle.Append("LEFT JOIN magasin AS m ON (a.no_magasin = m.no_magasin) ");
                    // The ORDER BY ranks candidate stores: 0 for the store named as code_depot of
                    // the target store, 1 for a store sharing its no_double_monnaie, 2 for any
                    // other; LIMIT 1 keeps the best-ranked row only.
                    queryGetInArticle.AppendFormat("WHERE a.no_libtaille = {0} AND a.no_critmod = {1} AND m.no_monnaies = {2} AND a.pva <> 0 ORDER BY CASE WHEN m.no_magasin = (SELECT code_depot FROM magasin WHERE no_magasin = {3}) THEN 0 ELSE CASE WHEN (SELECT no_double_monnaie FROM magasin WHERE no_magasin = {3}) = m.no_double_monnaie THEN 1 ELSE 2 END END LIMIT 1 ",
                        SqlLiteral(noLibTaille), SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noMagasin));
                    // lecture never resets the scratch fields, so when a query yields no row the
                    // test below still sees the values left by the previous query (initially
                    // zero).
                    this.lecture(ContexteMetier, queryGetInArticle);
                    // Success is judged on PCF only; a row with a non-zero sale price but a zero
                    // a_pa_hc does not stop the search.
                    if (_temp_PCF != decimal.Zero) { this.AffectBonPrix(); return true; }
                    #region sur les prix mouvements
                    // Second attempt: the most recent non-zero sale price from movement lines
                    // (detmvt) or order lines (detcde) for this criterion, size and currency.
                    queryGetInArticle = new StringBuilder();
                    // Movement and order lines only carry one sale price, so pvb to pvf are
                    // returned as 0 and pa2 fills both a_pa and a_pamp; date_ent is an eleventh
                    // column that lecture ignores.
                    queryGetInArticle.Append("(SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
                    queryGetInArticle.Append("FROM detmvt AS d ");
                    queryGetInArticle.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                    queryGetInArticle.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
                    queryGetInArticle.Append("LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) ");
                    queryGetInArticle.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
                    // A line qualifies when either its header or its store uses the requested
                    // currency as no_double_monnaie.
                    queryGetInArticle.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} OR m.no_double_monnaie = {1}) AND a.no_libtaille = {2} AND d.pv2 <> 0",
                        SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noLibTaille));
                    queryGetInArticle.Append(" UNION ");
                    queryGetInArticle.Append("SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
                    queryGetInArticle.Append("FROM detcde AS d ");
                    queryGetInArticle.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                    queryGetInArticle.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
                    queryGetInArticle.Append("LEFT JOIN entcde AS e ON(l.no_entcde = e.no_entcde) ");
                    queryGetInArticle.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
                    // The closing parenthesis wraps the whole UNION so that ORDER BY date_ent desc
                    // LIMIT 1 picks the newest line across both tables.
                    queryGetInArticle.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} OR m.no_double_monnaie = {1}) AND a.no_libtaille = {2} AND d.pv2 <> 0) ORDER BY date_ent desc LIMIT 1",
                        SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noLibTaille));
                    this.lecture(ContexteMetier, queryGetInArticle);
                    if (_temp_PCF != decimal.Zero) { this.AffectBonPrix(); return true; }
                    #endregion

                    // Nothing found: public prices are zeroed so a caller sees a consistent empty
                    // result.
                    this.Clear(); return false;
                    #endregion
                }
                else
                {
                    #region Prix seul
                    //Chercher d'abord dans les prix actuels
                    StringBuilder queryGetInArticle = new StringBuilder();
                    // Same ten columns in the same order as the other queries, as lecture
                    // requires.
                    queryGetInArticle.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
                    queryGetInArticle.Append("FROM article AS a ");
                    // First attempt for a single-price criterion: any size of this criterion
                    // already stocked in the same store, without a currency filter.
                    queryGetInArticle.AppendFormat("WHERE a.no_magasin = {0} AND a.no_critmod = {1} AND a.pva <> 0 LIMIT 1",
                        SqlLiteral(noMagasin), SqlLiteral(noCritmod));
                    this.lecture(ContexteMetier, queryGetInArticle);
                    if (_temp_PCF != decimal.Zero) { this.AffectBonPrix(); return true; }

                                        // Second attempt: any store using the requested currency,
                                        // with the same store ranking as the multiple-price query
                                        // but no size filter.
                                        queryGetInArticle = new StringBuilder();
                                        queryGetInArticle.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
                                        queryGetInArticle.Append("FROM article AS a ");
                                        queryGetInArticle.Append("LEFT JOIN magasin AS m ON (a.no_magasin = m.no_magasin) ");
                                        queryGetInArticle.AppendFormat("WHERE a.no_critmod = {0} AND m.no_monnaies = {1} AND a.pva <> 0 ORDER BY CASE WHEN m.no_magasin = (SELECT code_depot FROM magasin WHERE no_magasin = {2}) THEN 0 ELSE CASE WHEN (SELECT no_double_monnaie FROM magasin WHERE no_magasin = {2}) = m.no_double_monnaie THEN 1 ELSE 2 END END LIMIT 1",
                                            SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noMagasin));
                                        this.lecture(ContexteMetier, queryGetInArticle);
                                        if (_temp_PCF != decimal.Zero) { this.AffectBonPrix(); return true; }
                                        #region sur les mouvements
                                        // Last attempt: the newest movement or order line for the
                                        // criterion in this currency, with no size condition.
                                        queryGetInArticle = new StringBuilder();
                                        queryGetInArticle.Append("(SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
                                        queryGetInArticle.Append("FROM detmvt AS d ");
                                        queryGetInArticle.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
                                        queryGetInArticle.Append("LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) ");
                                        queryGetInArticle.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
                                        // Besides requiring a non-zero pv2, lines whose pv2 equals
                                        // pv are skipped here, unlike the multiple-price branch.
                                        queryGetInArticle.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} or m.no_double_monnaie = {1}) AND d.pv2 <> 0 AND d.pv2 <> d.pv",
                                            SqlLiteral(noCritmod), SqlLiteral(noMonnaieR));
                                        queryGetInArticle.Append(" UNION ");
                                        queryGetInArticle.Append("SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
                                        queryGetInArticle.Append("FROM detcde AS d ");
                                        queryGetInArticle.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
                                        queryGetInArticle.Append("LEFT JOIN entcde AS e ON(l.no_entcde = e.no_entcde) ");
                                        queryGetInArticle.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
                                        queryGetInArticle.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} or m.no_double_monnaie = {1}) AND d.pv2 <> 0 AND d.pv2 <> d.pv) ORDER BY date_ent desc LIMIT 1",
                                       SqlLiteral(noCritmod), SqlLiteral(noMonnaieR));
                                        this.lecture(ContexteMetier, queryGetInArticle);
                                        if (_temp_PCF != decimal.Zero) { this.AffectBonPrix(); return true; }
                                        #endregion
                    // All four attempts failed, so the public prices are reset and false is
                    // returned.
                    this.Clear(); return false;
                    #endregion
                }
            }

            /// <summary>
            /// Lecture dans la table article
            /// </summary>
            /// <param name="ContexteMetier"></param>
            /// <param name="queryGetPrice"></param>
            private void lecture(ContexteMetier ContexteMetier, StringBuilder queryGetPrice)
            {
                // The callback assigns every scratch field from the row it is given; columns 0 to
                // 8 are read with GetDecimal directly, so each query must return numeric values
                // there.
                ContexteMetier.SQLReader(queryGetPrice.ToString(), delegate (SQLReaderResult data)
                {
                    _temp_PA = data.DataReader.GetDecimal(0);
                    _temp_PCF = data.DataReader.GetDecimal(1);
                    _temp_Pamp = data.DataReader.GetDecimal(2);
                    _temp_PVA = data.DataReader.GetDecimal(3);
                    _temp_PVB = data.DataReader.GetDecimal(4);
                    _temp_PVC = data.DataReader.GetDecimal(5);
                    _temp_PVD = data.DataReader.GetDecimal(6);
                    _temp_PVE = data.DataReader.GetDecimal(7);
                    _temp_PVF = data.DataReader.GetDecimal(8);
                    // Only the tenth column is checked for NULL, defaulting the tax-free price to
                    // zero.
                    if (!data.DataReader.IsDBNull(9))
                        _temp_PVAHT = data.DataReader.GetDecimal(9);
                    else
                        _temp_PVAHT = decimal.Zero;
                });
            }

            /// <summary>
            /// Affecter des prix a la class
            /// </summary>
            private void AffectBonPrix()
            {
                // Copies scratch values into the public fields, which is what makes a successful
                // query visible to AddArticle.
                this.PA = _temp_PA;
                this.PCF = _temp_PCF;
                this.PVA = _temp_PVA;
                this.PVAHT = _temp_PVAHT;
                this.PVB = _temp_PVB;
                this.PVC = _temp_PVC;
                this.PVD = _temp_PVD;
                this.PVE = _temp_PVE;
                this.PVF = _temp_PVF;
                this.Pamp = _temp_Pamp;
            }

            /// <summary>
            /// Effacer les prix en mémoire
            /// </summary>
            private void Clear()
            {
                // Zeroes the public prices only; the scratch fields keep whatever the last query
                // read.
                this.PA = decimal.Zero;
                this.PCF = decimal.Zero;
                this.PVA = decimal.Zero;
                this.PVAHT = decimal.Zero;
                this.PVB = decimal.Zero;
                this.PVC = decimal.Zero;
                this.PVD = decimal.Zero;
                this.PVE = decimal.Zero;
                this.PVF = decimal.Zero;
                this.Pamp = decimal.Zero;
            }
        }

        /// <summary>
        /// When false, _WriteSql does not queue the DupliqueArticle instruction even if the user
        /// parameters ask for all articles or prices to be generated.
        /// </summary>
        private bool _GenerationArticle = true;

        public bool GenerationArticle
        {
            get { return _GenerationArticle; }
            set { _GenerationArticle=value; }
        }

        public InstArticle() : base() { }
        public InstArticle(Field[] fields) : base("article", fields) { }
        public InstArticle(Fields fields) : base("article", fields) { }
        public InstArticle(string[] Keys, Field[] fields) : base("article", Keys, fields) { }
        public InstArticle(string[] Keys, Fields fields) : base("article", Keys, fields) { }
        /// <summary>
        /// Builds the three key fields no_critmod, no_magasin and no_libtaille that _WriteSql reads
        /// back.
        /// </summary>
        public InstArticle(string No_CritMod, string No_Magasin, string No_LibTaille) : this(new Field[] { new Field("no_critmod", No_CritMod), new Field("no_magasin", No_Magasin), new Field("no_libtaille", No_LibTaille) }) { }

        /// <summary>
        /// Writes this article and its dependent rows in several stages: resolve the size entry,
        /// repair the size if needed, queue dispotaille, code and critcode inserts on insert, then
        /// either execute the article or map onto an already existing one, and finally register a
        /// NoReturn for it.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // Must run before GetContexteMetier and the _Operation caches used below.
            _InitEnvironement(Operation);                    
            ContexteReplicateur context = GetContexteMetier(Operation);
            // MAGIC
            Field magicdispotaille = null;
            // On update the key numbers are converted first and the incoming no_dispotaille is
            // taken as is; on insert magic fields are resolved first, and a no_dispotaille that is
            // neither a MagicField nor a reference is dropped so it is looked up again.
            if (TypeInstruction == TypeInstruction.Update) { _ChangeNumeroKey(); magicdispotaille = _Fields.ReturnObject("no_dispotaille"); }
            else { GetUpdateMagicField(Operation, true, null, false); magicdispotaille = _Fields.ReturnObject("no_dispotaille"); if (magicdispotaille != null && !(magicdispotaille is MagicField) && !magicdispotaille.IsRef()) magicdispotaille = null; }

            string no_magasin = _Fields.ValeurChamp("no_magasin");
            string no_critmod = _Fields.ValeurChamp("no_critmod");
            string no_libtaille = _Fields.ValeurChamp("no_libtaille");

            bool testTailleExiste = false;
            // A magic value that is not a reference already names a dispotaille row, so the size
            // is read from it instead of trusting the incoming no_libtaille.
            if (magicdispotaille != null && !magicdispotaille.IsRef()) // Prise en compte du cas où on a un magic qui n'est une référence (problème introduit avec la gestion des tailles supplémentaires)
            {
                // The size found replaces no_libtaille both on this article and on each child
                // critcode instruction, keeping them in agreement.
                context.SQLReader(string.Format("SELECT DISTINCT no_libtaille FROM dispotaille WHERE no_dispotaille = {0}", SqlLiteral(Convert.ToString(magicdispotaille.Value))), delegate (SQLReaderResult data)
                {
                    no_libtaille = data.DataReader.GetString(0);
                    _Fields.Add(new Field("no_libtaille", no_libtaille));
                    foreach (Instruction instruction in Instructions)
                    {
                        if (instruction.Table == "critcode")
                            ((InstructionIU)instruction).Fields.Add(new Field("no_libtaille", no_libtaille));
                    }
                    testTailleExiste = true;
                });
            }
            else if (magicdispotaille == null || magicdispotaille.IsRef())
            {
                // Without a usable dispotaille, it is searched by size and criterion;
                // testTailleExiste then records that no dispotaille insert is needed.
                context.SQLReader(string.Format("SELECT DISTINCT no_dispotaille FROM dispotaille WHERE no_libtaille = {0} and no_critmod = {1}", SqlLiteral(no_libtaille), SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
                {
                    // A plain field is replaced by a new one holding the found id; a magic field
                    // keeps its identity but gets the id as its value.
                    if (magicdispotaille == null || !(magicdispotaille is MagicField))
                        magicdispotaille = new Field("no_dispotaille", data.DataReader.GetString(0));
                    else
                    {
                        MagicField magic = (magicdispotaille as MagicField);
                        magic.Value = data.DataReader.GetString(0);
                        // Registering the magic value lets other instructions that refer to the
                        // same magic id resolve to the existing dispotaille; an already registered
                        // id is left unchanged.
                        if (!Operation._EspaceOperation._DicMagic.ContainsKey(magic.MagicID))
                            Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(magic.MagicID, magic.Value, magic.IsNumeric));
                    }
                    _Fields.Add(magicdispotaille);
                    foreach (Instruction instruction in Instructions)
                    {
                        if (instruction.Table == "critcode")
                            ((InstructionIU)instruction).Fields.Add(new Field("no_dispotaille", data.DataReader.GetString(0)));
                    }
                    testTailleExiste = true;
                });
            }
            // Pour les mises à jour, une taille inconnue provoque une création plutôt qu'une erreur
            if (!testTailleExiste)
            {
                // Entered when no dispotaille exists: the size is checked against the model's grid
                // and, if foreign, replaced by an equivalent or nearby size, with the outcome
                // cached per "critmod-libtaille" key.
                bool noterreur;
                string libelleTailleOrigine;
                string key = string.Format("{0}-{1}", no_critmod, no_libtaille);

                if (!_Operation._EspaceOperation._DicCritGrille.ContainsKey(key))
                {
                    libelleTailleOrigine = "";
                    // Defaults to no error, so a criterion for which the check query returns no
                    // row is treated as valid.
                    noterreur = true;

                    // Column 0 is true when the model's size grid is the one the given size
                    // belongs to; column 1 is that size's label, used in logs and for matching.
                    context.SQLReader(string.Format("SELECT m.no_grille_taille = lt.no_grille_taille, lt.libelle FROM critmod LEFT JOIN modele as m USING(no_modele) LEFT JOIN libtaille as lt ON(lt.no_libtaille = {1}) WHERE no_critmod = {0}", SqlLiteral(no_critmod), SqlLiteral(no_libtaille)), delegate (SQLReaderResult data)
                    {
                        noterreur = data.DataReader.GetBoolean(0);
                        libelleTailleOrigine = data.DataReader.GetString(1);
                    });

                    // A matching grid caches the size as its own replacement (the else below), so
                    // the check is not repeated for this key.
                    if (!noterreur)
                    {
                        context.Logs.Warning("Insertion d'une taille incorrecte : {0}-{1} [{2}], Tentative de correction !!", no_critmod, no_libtaille, libelleTailleOrigine);

                        // Only a non-numeric label is matched by text; a numeric label goes
                        // straight to the nearest-position search.
                        if (!FormatString.IsDecimal(libelleTailleOrigine))
                        {
                            // Looks in the model's grid for a size carrying the same label as the
                            // foreign size; a match is cached as the replacement.
                            context.SQLReader(string.Format("SELECT ltm.no_libtaille, ltm.libelle FROM critmod LEFT JOIN modele as m USING(no_modele) LEFT JOIN libtaille as ltm USING(no_grille_taille) LEFT JOIN libtaille as lt ON(lt.no_libtaille = {1}) WHERE no_critmod = {0} and ltm.libelle = lt.libelle", SqlLiteral(no_critmod), SqlLiteral(no_libtaille)), delegate (SQLReaderResult data)
                            {
                                context.Logs.Warning("Le programme a trouvé la même taille : {0}", data.DataReader.GetString(1));

                                no_libtaille = data.DataReader.GetString(0);
                                _Operation._EspaceOperation._DicCritGrille.Add(key, no_libtaille);

                                noterreur = true;
                            });
                        }

                        // Still unresolved: choose the grid size whose ordre is closest to the
                        // foreign size's ordre, among sizes not yet used by an article of this
                        // criterion and not in quarantine.
                        if (!noterreur)
                        {
                            int? postailleIdeal = null;

                            // Column 0 is the highest free ordre at or below the target and column
                            // 2 the lowest at or above; column 1 is the largest gap below and
                            // column 3 the smallest gap above, with -1 and 9999999 as out-of-range
                            // markers.
                            context.SQLReader(string.Format(
@"SELECT  
max(case when ltm.ordre <= lt.ordre then ltm.ordre ELSE -1 END),
max(case when ltm.ordre <= lt.ordre then lt.ordre - ltm.ordre ELSE -1 END),
min(case when ltm.ordre >= lt.ordre then ltm.ordre ELSE 9999999 END),	
min(case when ltm.ordre >= lt.ordre then ltm.ordre - lt.ordre ELSE 9999999 END)
FROM critmod as c
LEFT JOIN modele as m USING(no_modele) 
LEFT JOIN libtaille as ltm USING(no_grille_taille) 
LEFT JOIN libtaille as lt ON(lt.no_libtaille = {1}) 
LEFT JOIN article as a ON(ltm.no_libtaille = a.no_libtaille and c.no_critmod = a.no_critmod)
WHERE c.no_critmod = {0} and a.no_article is null and ltm.quarantaine = 0", SqlLiteral(no_critmod), SqlLiteral(no_libtaille)), delegate (SQLReaderResult data)
                            {
                                // Example: target ordre 5 with free sizes at 3 and 8 gives 3, 2,
                                // 8, 3; dif1 = 2 and dif2 = 3, so ordre 3 is chosen.
                                int? dif1 = null;
                                int? dif2 = null;

                                // A negative gap is the -1 marker and NULL means no row matched,
                                // so both leave dif1 unset.
                                if (!data.DataReader.IsDBNull(1) && data.DataReader.GetInt32(1) >= 0)
                                    dif1 = data.DataReader.GetInt32(1);

                                // The 9999999 marker is above 99999 and is rejected, leaving dif2
                                // unset when no free size lies above.
                                if (!data.DataReader.IsDBNull(3) && data.DataReader.GetInt32(3) < 99999)
                                    dif2 = data.DataReader.GetInt32(3);

                                if (dif1 != null && dif2 != null)
                                {
                                    // On a tie the lower position wins because the test is
                                    // less-or-equal.
                                    if (dif1 <= dif2)
                                        postailleIdeal = data.DataReader.GetInt32(0);
                                    else
                                        postailleIdeal = data.DataReader.GetInt32(2);
                                }
                                else
                                {
                                    if (dif1 != null)
                                        postailleIdeal = data.DataReader.GetInt32(0);
                                    else if (dif2 != null)
                                        postailleIdeal = data.DataReader.GetInt32(2);
                                }
                            });

                            // Without any free grid size the original no_libtaille is kept and
                            // nothing is cached, so a later article with the same key repeats the
                            // search.
                            if (postailleIdeal != null)
                            {
                                // Maps the chosen position back to a no_libtaille in the model's
                                // grid and caches it for the key.
                                context.SQLReader(string.Format(
@"SELECT ltm.no_libtaille, ltm.libelle
FROM critmod as c
LEFT JOIN modele as m USING(no_modele) 
LEFT JOIN libtaille as ltm USING(no_grille_taille) 
WHERE c.no_critmod = {0}  and ltm.ordre = {1}", SqlLiteral(no_critmod), postailleIdeal), delegate (SQLReaderResult data)
                                {
                                    no_libtaille = data.DataReader.GetString(0);
                                    _Operation._EspaceOperation._DicCritGrille.Add(key, no_libtaille);

                                    noterreur = true;

                                    context.Logs.Warning("Le programme a déterminé que la taille [{0}] était la plus probable pour remplacer [{1}]", data.DataReader.GetString(1), libelleTailleOrigine);
                                });
                            }else
                                context.Logs.Warning("Il est impossible de trouver un taille valide, il y a donc une erreur de taille");
                        }
                    }else
                        _Operation._EspaceOperation._DicCritGrille.Add(key, no_libtaille);
                }
                else
                    no_libtaille = _Operation._EspaceOperation._DicCritGrille[key];


                // The resolved size, possibly unchanged, is put on this article so later steps and
                // the executed row use it.
                _Fields.Add(new Field("no_libtaille", no_libtaille));
            }
            // END MAGIC
            #region critcode et dispotaille
            if (TypeInstruction == TypeInstruction.Insert)
            {               
                // The first article of a criterion in this operation loads its pm flag and the
                // sizes that already have codes; later articles only consult the in-memory sets,
                // which are updated as codes are queued.
                if (!_Operation._EspaceOperation._DicCritmod.ContainsKey(no_critmod))
                {
                    // The single-value SQLReader overload must return a boolean here, since the
                    // result is cast directly.
                    _Operation._EspaceOperation._DicCritmod.Add(no_critmod, (bool)context.SQLReader(string.Format("SELECT pm FROM critmod WHERE no_critmod = {0}", SqlLiteral(no_critmod))));
                    // les tailles à recherchées dans les codes barres doivent êtred éjà existantes, on réinitialise la taille
                    context.SQLReader(string.Format("SELECT DISTINCT cc.no_libtaille FROM critcode AS cc LEFT JOIN code AS c ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {1} AND c.type = {0}", (int)TTypeDeCode.Interne, SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
                    {
                        // Sizes owning an internal code are recorded as "critmod-libtaille" so no
                        // second internal code is created for them.
                        string key = string.Format("{0}-{1}", no_critmod, data.DataReader.GetString(0));
                        _Operation._EspaceOperation._DicCountTaille.Add(key);
                    });
                    // Existing gencod sizes are only loaded when gencod generation is enabled, the
                    // only case where the set is consulted.
                    if (Operation._Environment.UserParams.LocalComportement.GenerationGencod)
                    {
                        context.SQLReader(string.Format("SELECT DISTINCT cc.no_libtaille FROM critcode AS cc LEFT JOIN code AS c ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {1} AND c.type = {0}", (int)TTypeDeCode.Gencod, SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
                        {
                            string key = string.Format("{0}-{1}", no_critmod, data.DataReader.GetString(0));
                            _Operation._EspaceOperation._DicCountTailleGencod.Add(key);
                        });
                    }
                }
                // Same "critmod-libtaille" format as the sets filled above, so membership tests
                // line up.
                string keyTaille = string.Format("{0}-{1}", no_critmod, no_libtaille);
                // A size without an internal code gets one, together with a dispotaille when none
                // exists yet.
                if (!_Operation._EspaceOperation._DicCountTaille.Contains(keyTaille))
                {
                    // A fresh magic id lets the dispotaille insert and the critcode link share an
                    // id that is only known at write time.
                    if (magicdispotaille == null)
                    {
                        magicdispotaille = new MagicField("no_dispotaille", "", MagicNumber.CreateRepMagic());
                        _Fields.Add(magicdispotaille);
                    }

                    _Operation._EspaceOperation._DicCountTaille.Add(keyTaille);

                    Fields fdispotaille = new Fields();
                    fdispotaille.Add(new Field("no_critmod", no_critmod));
                    fdispotaille.Add(new Field("no_libtaille", no_libtaille));
                    fdispotaille.Add(magicdispotaille);

                    // A dispotaille found earlier is linked to, not inserted again.
                    if (!testTailleExiste)
                    {
                        InsInsertMagic Instruction = new InsInsertMagic("dispotaille", fdispotaille);
                        Instruction.NewIdReplicateur();
                        Instructions.Add(Instruction);
                    }

                    // Queues the internal code and its critcode link; the AutoCodeBarres mask and
                    // its two code types are passed as given.
                    CreateCritCode(no_critmod, no_libtaille, keyTaille, TTypeDeCode.Interne, magicdispotaille, new AutoCodeBarres("00<id>______<key>", TTypeDeCode.Interne, TTypeDeCode.Gencod));
                }
                // Génération des gencods
                if (Operation._Environment.UserParams.LocalComportement.GenerationGencod && !_Operation._EspaceOperation._DicCountTailleGencod.Contains(keyTaille))
                {
                    // Marking the size before creating the code keeps a second article of the same
                    // size from adding another gencod.
                    _Operation._EspaceOperation._DicCountTailleGencod.Add(keyTaille);

                    // An empty mask is replaced in the shared user parameters, so the default also
                    // applies to every later article.
                    if (Operation._Environment.UserParams.LocalComportement.MaskGencod == "")
                        Operation._Environment.UserParams.LocalComportement.MaskGencod = "20<id>______<key>";// On remet un masque par défaut
                    CreateCritCode(no_critmod, no_libtaille, keyTaille, TTypeDeCode.Gencod, magicdispotaille, new AutoCodeBarres(Operation._Environment.UserParams.LocalComportement.MaskGencod, TTypeDeCode.Gencod, TTypeDeCode.Interne));
                }
                // Génération script gencod
                if (Operation._Environment.UserParams.LocalComportement.GenerationScriptGencod && !_Operation._EspaceOperation._DicCountTailleScriptGencod.Contains(keyTaille))
                {
                    // Each size runs the scripted gencods at most once per operation.
                    _Operation._EspaceOperation._DicCountTailleScriptGencod.Add(keyTaille);
                    foreach (ScriptGencod script in Operation._Environment.UserParams.LocalComportement.GenerationScriptGencodParams.ScriptGencods)
                    {
                        // Scripts with an empty mask are skipped entirely.
                        if (script.MaskGencod != "")
                        {
                            // A filter is an SQL format string filled with the criterion as {0}
                            // and the size as {1}, expected to return a boolean.
                            if (script.Filtre != "")
                            {
                                // A per-size filter is evaluated for every size; another filter is
                                // evaluated only the first time and its cached result reused.
                                if (script.FiltreALaTaille || !_Operation._EspaceOperation._DicCountTailleScriptGencodTaille.ContainsKey(script.Filtre))
                                {
                                    // Only the first result of each filter text is cached, so for
                                    // per-size filters later results are used here but never
                                    // stored.
                                    bool resultat = (bool)context.SQLReader(string.Format(script.Filtre, no_critmod, no_libtaille));
                                    if (!_Operation._EspaceOperation._DicCountTailleScriptGencodTaille.ContainsKey(script.Filtre))
                                        _Operation._EspaceOperation._DicCountTailleScriptGencodTaille.Add(script.Filtre, resultat);
                                    if (!resultat)
                                        continue;
                                }
                                // For a filter not tied to the size, the cached result decides for
                                // all sizes, skipping the script when it was false.
                                if (!script.FiltreALaTaille && !_Operation._EspaceOperation._DicCountTailleScriptGencodTaille[script.Filtre])
                                    continue;

                            }
                            // Turns the mask into a LIKE pattern: <key> becomes one wildcard and
                            // <id> four, so "20<id>______<key>" yields "20" followed by eleven
                            // underscores.
                            string maskSQL = script.MaskGencod.ToLower().Replace("<key>", "_").Replace("<id>", "____");
                            // The test is true only when exactly one type 1 code of this size
                            // matches the pattern; any other count leads to a new code below.
                            string query = string.Format("SELECT count(*) = 1 FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} AND c.type = 1 AND trim(both ' ' from code) like '{2}'", SqlLiteral(no_critmod), SqlLiteral(no_libtaille), maskSQL);
                            bool isExiste = (bool)context.SQLReader(query);
                            if (!isExiste)
                                CreateCritCode(no_critmod, no_libtaille, keyTaille, TTypeDeCode.Gencod, magicdispotaille, new AutoCodeBarres(script.MaskGencod, TTypeDeCode.Gencod, TTypeDeCode.Interne));
                        }
                    }
                }
            }
            #endregion
            // Collects the article's internal id for the caller; it is added to NoReturns at the
            // very end.
            NoReturn NoReturn = new NoReturn(this, _Table);
            string key2 = string.Format("{0}-{1}", no_magasin, no_critmod);
            // Existing articles of a store and criterion are loaded once into _DicExistArt, keyed
            // "magasin-critmod-libtaille" and holding no_article.
            if (!Operation._EspaceOperation._DicLectureArt.Contains(key2))
            {
                Operation._EspaceOperation._DicLectureArt.Add(key2);
                context.SQLReader(string.Format("SELECT DISTINCT a.no_libtaille, a.no_article FROM article AS a WHERE a.no_magasin = {0} AND a.no_critmod = {1}", SqlLiteral(no_magasin), SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
                {
                    string key = string.Format("{0}-{1}-{2}", no_magasin, no_critmod, data.DataReader.GetString(0));
                    _Operation._EspaceOperation._DicExistArt.Add(key, data.DataReader.GetString(1));
                });
            }

            // Also includes articles written earlier in this operation, since each executed
            // article is added under this key.
            string key1 = string.Format("{0}-{1}-{2}", no_magasin, no_critmod, no_libtaille);
            // The article is new for this store, criterion and size, so it is written.
            if (!_Operation._EspaceOperation._DicExistArt.ContainsKey(key1))
            {
                // An update keeps the internal id carried by its own fields.
                if (TypeInstruction == TypeInstruction.Update)
                    NoReturn.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
                else
                {
                    // On insert the id taken from the fields is pinned as the internal field and
                    // forced, then AddArticle adds the price columns.
                    NoReturn.No_Interne = NoReturn.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
                    _Fields.Add(new Field(ChampInterne(), NoReturn.No_Interne));
                    _ForceNoInterne(NoReturn.No_Interne.ToString());
                    AddArticle(context, no_critmod, no_magasin, no_libtaille);
                }

                // Children (dispotaille, code, critcode) are written before the article itself
                // executes.
                if (Instructions.Count != 0)
                    foreach (Instruction instruction in Instructions)
                        instruction._WriteSql(Operation, Version, NoReturns);

                // Magic fields are resolved again because the children may have just produced
                // their ids.
                GetUpdateMagicField(Operation, false, null, true);
                _Execute();

                // Caching the new id makes a later instruction for the same key follow the
                // existing-article branch.
                _Operation._EspaceOperation._DicExistArt.Add(key1, NoReturn.No_Interne.ToString());
                if (TypeInstruction == TypeInstruction.Insert)
                {
                    #region Events for PriceSolde
                    // A deferred Solde task is queued per inserted article for its criterion.
                    AddDifferer(TagOperation.Solde, new InsAddSolde(no_critmod).NewIdReplicateur(), no_critmod, true, 30);
                    #endregion Events
                }
                // Queues duplication across the criterion only when the user parameters ask for it
                // and GenerationArticle is true.
                if ((Operation._Environment.UserParams.LocalComportement.GenerationAllArticle || Operation._Environment.UserParams.LocalComportement.GenerationAllPrix) && _GenerationArticle)
                    Operation.Instructions.Add(new DupliqueArticle(no_critmod).NewIdReplicateur());
            }
            else
            {
                // The article already exists: nothing is executed for it, and its fields and
                // NoReturn are pointed at the known id.
                if (TypeInstruction == TypeInstruction.Update)
                {
                    string id = _Fields.ValeurChamp(_ChampInterne);
                    // When the incoming id differs, _GestionMappage records the change from the
                    // incoming id to the existing one before the fields are swapped.
                    if (_Operation._EspaceOperation._DicExistArt[key1] != id)
                    {
                        _GestionMappage(id, _Operation._EspaceOperation._DicExistArt[key1]);

                        _Fields.Add(new Field(ChampInterne(), _Operation._EspaceOperation._DicExistArt[key1]));
                        NoReturn.No_Interne = Convert.ToInt64(_Operation._EspaceOperation._DicExistArt[key1]);
                        _ForceNoInterne(_Operation._EspaceOperation._DicExistArt[key1]);
                    }
                }
                else
                {
                    // On insert the existing id is written into the id field, and for a magic
                    // field also into the operation's magic table so dependents resolve to it.
                    Field fieldId = _Fields.ReturnObject(ChampInterne());
                    if (fieldId != null)
                    {
                        fieldId.Value = _Operation._EspaceOperation._DicExistArt[key1];
                        MagicField magic = fieldId as MagicField;
                        if (magic != null)
                        {
                            if(!Operation._EspaceOperation._DicMagic.ContainsKey(magic.MagicID))
                                Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(magic.MagicID, _Operation._EspaceOperation._DicExistArt[key1], true));
                            else
                                Operation._EspaceOperation._DicMagic[magic.MagicID].Valeur = _Operation._EspaceOperation._DicExistArt[key1];
                        }
                    }
                    else
                        _Fields.Add(new Field(ChampInterne(), _Operation._EspaceOperation._DicExistArt[key1]));

                    // NoReturn carries the existing id so the caller sees the same article whether
                    // or not it was written now.
                    NoReturn.No_Interne = Convert.ToInt64(_Operation._EspaceOperation._DicExistArt[key1]);
                    _ForceNoInterne(_Operation._EspaceOperation._DicExistArt[key1]);
                }

                // Children are still written, so codes and links queued above are created for the
                // existing article.
                if (Instructions.Count != 0)
                    foreach (Instruction instruction in Instructions)
                        instruction._WriteSql(Operation, Version, NoReturns);
            }
            // After one pass the instance is marked as an update.
            TypeInstruction = TypeInstruction.Update;
            NoReturns.Add(NoReturn);
        }

        /// <summary>
        /// Queues a code insert and the critcode link to it; both share one new magic no_code, and
        /// the link also gets the dispotaille field, magic or plain.
        /// </summary>
        private void CreateCritCode(string no_critmod, string no_libtaille, string key, TTypeDeCode TypeDeCode, Field magicdispotaille, AutoCalCul AutoCalCul)
        {
            Fields fCode = new Fields();
            // The code value starts empty; the AutoCalCul attached below receives the mask and
            // code types.
            MagicField magicno_code = new MagicField("no_code", "", MagicNumber.CreateRepMagic());
            fCode.Add(new Field("code", ""));
            fCode.Add(magicno_code);
            fCode.Add(new Field("type", (int)TypeDeCode));
            InsInsertMagic instCode = new InsInsertMagic("code", fCode);
            instCode.NewIdReplicateur();
            instCode.AutoCalCuls.AddRange(new AutoCalCul[] { AutoCalCul });
            Instructions.Add(instCode);

            // Added after the code instruction, so it is written after the code it points to.
            Fields fCritCode = new Fields();
            fCritCode.Add(new Field("no_critmod", no_critmod));
            fCritCode.Add(new Field("no_libtaille", no_libtaille));
            fCritCode.Add(magicno_code);
            fCritCode.Add(magicdispotaille);
            InstInsertLienMagic critCode = new InstInsertLienMagic("critcode", fCritCode, false);
            critCode.NewIdReplicateur();
            Instructions.Add(critCode);
        }

        /// <summary>
        /// Builds a PostgreSQL escape-string literal: backslashes and single quotes are doubled,
        /// and null becomes an empty literal, so a'b\c gives E'a''b\\c'.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return "E'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        #region Price
        /// <summary>
        /// Methode a qui on peut rajouter des article
        /// </summary>
        /// <param name="context"></param>
        /// <param name="No_CritMod"></param>
        /// <param name="No_Magasin"></param>
        /// <param name="No_LibTaille"></param>
        protected virtual void AddArticle(ContexteMetier context, string No_CritMod, string No_Magasin, string No_LibTaille)
        {
            // Fills the critmod's pm flag if missing, as _WriteSql already does on insert, then
            // reads it as the multiple-price switch.
            if (!_Operation._EspaceOperation._DicCritmod.ContainsKey(No_CritMod))
                context.SQLReader(string.Format("SELECT pm FROM critmod WHERE no_critmod = {0}", SqlLiteral(No_CritMod)), delegate (SQLReaderResult data)
                {
                    _Operation._EspaceOperation._DicCritmod.Add(No_CritMod, data.DataReader.GetBoolean(0));
                });

            bool prixMultiple = _Operation._EspaceOperation._DicCritmod[No_CritMod];
            // A store's currency is read once per operation and reused for every article of that
            // store.
            if (!_Operation._EspaceOperation._DicMonnaiesMagasin.ContainsKey(No_Magasin))
                _Operation._EspaceOperation._DicMonnaiesMagasin.Add(No_Magasin, context.SQLReader(string.Format("SELECT no_monnaies FROM magasin WHERE no_magasin = {0}", SqlLiteral(No_Magasin))).ToString());
            string noMonnaieR = _Operation._EspaceOperation._DicMonnaiesMagasin[No_Magasin];

            // Guessed prices are shared: per criterion and store when single-priced, and per size
            // as well when multiple-priced.
            string key = "";
            if (!prixMultiple)
                key = string.Format("{0}-{1}", No_CritMod, No_Magasin);
            else
                key = string.Format("{0}-{1}-{2}", No_CritMod, No_Magasin, No_LibTaille);

            GuessPrice GP = null;
            // A failed guess is cached too, so its zero prices are reused without querying again.
            if (!_Operation._EspaceOperation._DicGuessPrices.ContainsKey(key))
            {
                GP = new GuessPrice();
                GP.FindPrice(context, prixMultiple, No_CritMod, No_Magasin, No_LibTaille, noMonnaieR, _Operation._Environment.UserParams.LocalComportement.MonnaieDefaut, _Operation._Environment.UserParams.LocalComportement.TailleDecimal);
                _Operation._EspaceOperation._DicGuessPrices.Add(key, GP);
            }
            else
                GP = _Operation._EspaceOperation._DicGuessPrices[key];

            // GetPrix writes back into the cached GuessPrice through ref, so an explicit incoming
            // price replaces the guess for all later articles with the same key.
            GP.PCF = (decimal)GetPrix("pa_hc", GP.PCF, ref GP.PCF);
            Fields.Add(new Field("pa_hc", GP.PCF));
            // With catalogue pricing, pa and pamp both take the purchase price pa_hc.
            if (_Operation._Environment.UserParams.LocalComportement.CreationPrixCatalogue)
            {
                Fields.Add(new Field("pa", GP.PCF));
                Fields.Add(new Field("pamp", GP.PCF));
            }
            else
            {
                // Otherwise pa and pamp use incoming or guessed values and fall back to pa_hc when
                // those are zero.
                Fields.Add(new Field("pa", GetPrix("pa", GP.PA, ref GP.PA, GP.PCF)));
                Fields.Add(new Field("pamp", GetPrix("pamp", GP.Pamp, ref GP.Pamp, GP.PCF)));
            }
            // Sale prices have no fallback, so a missing guess and no incoming value leave them at
            // zero.
            Fields.Add(new Field("pva", GetPrix("pva", GP.PVA, ref GP.PVA)));
            Fields.Add(new Field("pvaht", GetPrix("pvaht", GP.PVAHT, ref GP.PVAHT)));
            Fields.Add(new Field("pvb", GetPrix("pvb", GP.PVB, ref GP.PVB)));
            Fields.Add(new Field("pvc", GetPrix("pvc", GP.PVC, ref GP.PVC)));
            Fields.Add(new Field("pvd", GetPrix("pvd", GP.PVD, ref GP.PVD)));
            Fields.Add(new Field("pve", GetPrix("pve", GP.PVE, ref GP.PVE)));
            Fields.Add(new Field("pvf", GetPrix("pvf", GP.PVF, ref GP.PVF)));
        }

        /// <summary>
        /// Returns the incoming numeric value of Champ, else Default, and replaces a zero result
        /// with Default2; the result is also stored in prix.
        /// </summary>
        private decimal GetPrix(string Champ, decimal Default, ref decimal prix, decimal Default2 = decimal.Zero)
        {
            Field field = this.Fields.ReturnObject(Champ);
            prix = Default;
            // A field with an empty Champ or a non-numeric value is ignored and the default kept.
            if (field != null && field.Champ != "" && TemplateObjet.API.FormatString.IsNumeric(field.Value))
                prix = StringSQL.SQLToDecimal(field.Value);
            // Example: pa arrives as "0", guessed PA is 12.5 and PCF is 10; prix becomes 0 from
            // the field, then 10 from Default2.
            if (prix == decimal.Zero)
                prix = Default2;
            return prix;
        }
        #endregion
    }
}
