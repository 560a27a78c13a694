/*
 * Runs one of a fixed set of named SQL reports, either by serializing the request to XML and
 * sending it over a replication stream or by running it against the local SQL pool, and returns
 * the rows as string arrays. The Queries enum carries each report's SQL text and display text as
 * attributes, which ComputeLocally and ToString read back. ComputeLocally turns Args into numbered
 * SQL parameters, prefixes three PostgreSQL planner settings, and collects only the rows of the
 * fourth statement. Both Query and ComputeLocally return a LiveResults object, which is itself
 * XML-serializable.
 */
using System;
using System.Collections.Generic;
using RepGestionSQL;
using TemplateObjet;
using RepClient;
using NetworkLayer.Comm;
using System.Linq;
using System.ComponentModel;

namespace RenviNex.Utilitaires
{
    /// <summary>
    /// A report request made of a query kind and its arguments. It serializes to XML so it can be
    /// sent to another peer.
    /// </summary>
    public class LiveQuery : SerializableXml<LiveQuery>
    {
        /// <summary>
        /// Selects both the SQL text (SqlQueryAttribute) and the display text (Description)
        /// attached to the enum member.
        /// </summary>
        public Queries TypeRequete;

        /// <summary>
        /// One entry per {n} placeholder of the chosen query. An entry may be a comma-separated
        /// list of integers, which fills an IN(...) clause.
        /// </summary>
        public string[] Args;

        public LiveQuery() { }
        /// <summary>
        /// Args is stored as given; the count is not checked here against the placeholders of the
        /// query.
        /// </summary>
        public LiveQuery(Queries TypeRequete, params string[] Args)
        {
            this.TypeRequete = TypeRequete;
            this.Args = Args;
        }
        /// <summary>
        /// Returns true when the replicator is TLR or when the remote configuration has
        /// RepFiltreMagasin turned off; in all other cases it returns false.
        /// </summary>
        public bool IsInformationOn(ReplicationDaemon Replicateur)
        {
            #region MyRegion
            if (Replicateur.IsTLR) return true;
            if (!Replicateur.Config.RemoteConfiguration.RepFiltreMagasin) return true;
            return false;
            #endregion
        }

        /// <summary>
        /// Runs the query on the peer at the other end of the stream, not on the local database.
        /// </summary>
        public LiveResults Query(ProgressTraitment LiveTraitment, RepStream Replicateur)
        {
            // Packet command is "LIVEQUERY" and the payload is this object's XML, so TypeRequete
            // and Args both travel.
            VNWInfoResponse resp = Replicateur.Send(LiveTraitment, VNWPacket.BuildQuery("LIVEQUERY", ToXml()));
            // The result XML is read from the response's StrErr field, not from a separate
            // payload.
            return LiveResults.LoadFromXML(resp.StrErr);
        }




        /// <summary>
        /// Errors are logged, not thrown: on any failure the returned LiveResults still has lignes
        /// null, whereas a query that runs with no matching rows gives an empty list.
        /// </summary>
        public LiveResults ComputeLocally(ProgressTraitment ComputeTraitment, RepEnvironment RepEnv)
        {
            LiveResults Res = new LiveResults();
            try
            {
                // A member with no SqlQuery attribute leads to the NotSupportedException below,
                // which the catch block logs.
                var TypeInfos = (SqlQueryAttribute)EnumDescription.ReturnAttribute(typeof(SqlQueryAttribute), TypeRequete);
                if (TypeInfos == null) throw new NotSupportedException();
                string Lower = TypeInfos.SqlQuery.ToLower();
                // Join count guess for the planner limits: the number of pieces left after
                // splitting the lowercased SQL on "join" and "(select", plus one. For
                // StockCdeCritMod, four joins and one "(select" give 6 pieces, so 7, and the limit
                // set below becomes Max(8, 7) = 8.
                int estimatedJointSize = 0;
                foreach (string select in Lower.Split(new string[] { "union" }, StringSplitOptions.None))
                {
                    {
                        // The split reads the whole query text, so every UNION branch produces the
                        // same value and Max keeps it.
                        estimatedJointSize = Math.Max(estimatedJointSize, TypeInfos.SqlQuery.ToLower().Split(new string[] { "join", "(select" }, StringSplitOptions.None).Length + 1);
                    }
                }
                var Pool = RepEnv.Daemon.SqlPool;
                // Chaque argument (ou chaque numéro d'une liste) passe en paramètre de la requête.
                var Parametres = new Dictionary<string, object>();
                // Placeholder text for each argument, filled in below and handed to string.Format
                // in the same order.
                string[] NomsParametres = new string[Args.Length];
                for (int i = 0; i < Args.Length; i++)
                {
                    // Example: Args = {"12", "5,7"} gives parameters p0_0 = 12, p1_0 = 5, p1_1 = 7
                    // and placeholder texts "@p0_0" and "@p1_0,@p1_1".
                    string[] Valeurs = Args[i].Split(',');
                    for (int j = 0; j < Valeurs.Length; j++)
                    {
                        // Every value must parse as a long; any other text throws FormatException,
                        // which is caught and logged below.
                        Parametres["p" + i + "_" + j] = long.Parse(Valeurs[j]);
                        Valeurs[j] = "@p" + i + "_" + j;
                    }
                    // Substituted for {i} in the SQL, so "IN({1})" becomes "IN(@p1_0,@p1_1)" while
                    // the values themselves stay in parameters.
                    NomsParametres[i] = string.Join(",", Valeurs);
                }
                // UIDs 0 to 2 are PostgreSQL session settings that raise the join and FROM
                // collapse limits to at least 8 and set the genetic optimizer threshold to 12. UID
                // 3 is the report itself; only its rows are kept.
                var Query = new SQLQuery[]
                                            {
                                                new SQLQuery(0, string.Format("SET geqo_threshold = {0}",12)),
                                                new SQLQuery(1, string.Format("SET join_collapse_limit = {0}",Math.Max(8,estimatedJointSize))),
                                                new SQLQuery(2, string.Format("SET from_collapse_limit = {0}",Math.Max(8,estimatedJointSize))),
                                                new SQLQuery(3, string.Format(TypeInfos.SqlQuery, NomsParametres), Parametres)
                                            };
                var DirectReader = new SQLDirectReader(Pool, Query);
                // Called for each executed statement; the UID test below filters out the SET
                // statements.
                DirectReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.Query.UID == 3)
                    {
                        // The list is created here, so lignes stays null if statement 3 never
                        // delivers a reader.
                        Res.lignes = new List<string[]>();
                        System.Data.IDataReader dr = SqlDataResult.DataReader;
                        while (dr.Read())
                        {
                            // Polls the reader's cancellation once per row, which lets long
                            // reports be stopped.
                            Reader.CancelCheck();
                            string[] Ligne = new string[dr.FieldCount];
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                object data = dr.GetValue(i);
                                // Database NULL becomes an empty string, so every cell of a row is
                                // a non-null string.
                                if (data == null || data is System.DBNull)
                                {
                                    Ligne[i] = Ligne[i] ?? "";
                                }
                                else
                                    Ligne[i] += Convert.ToString(data);
                            }
                            Res.lignes.Add(Ligne);
                        }
                    }
                };
                // Hands the reader's connection to the pool's RestaureOptimisation, tied to the
                // SET statements sent before the report.
                DirectReader.RawTraitement += delegate (SQLDirectReader Reader)
                    {
                        RepEnv.Daemon.SqlPool.RestaureOptimisation(Reader.SQLConnection);
                    };
                // Runs all four statements; the handlers above fill Res during this call.
                DirectReader.Execute(ComputeTraitment);
            }
            catch (Exception exc)
            {
                // Only the first inner exception is unwrapped before logging.
                if (exc.InnerException != null) exc = exc.InnerException;
                ComputeTraitment.Logs.Error(exc, "Erreur durant l'éxécution de la live query '{0}'", EnumDescription.ReturnDescription(TypeRequete));
            }
            // Res is returned whether the run succeeded or not.
            return Res;
        }

        /// <summary>
        /// Fills the Description placeholders with Args. string.Format throws FormatException when
        /// Args has fewer entries than the highest {n} index used.
        /// </summary>
        public override string ToString()
        {
            return string.Format(EnumDescription.ReturnDescription(TypeRequete), Args);
        }

        /// <summary>
        /// Each member's SqlQuery and Description use the same {n} indexes, so one Args array fits
        /// both.
        /// </summary>
        public enum Queries
        {
            /// <summary>
            /// Arguments are a store number and an article number.
            /// </summary>
            [SqlQuery("SELECT * FROM article WHERE no_magasin = {0} AND no_article = {1}")]
            [Description("Stock pour la taille {1} et le magasin {0}")]
            StockTailleMagasin,

            /// <summary>
            /// {0} is a list of card numbers (l.no_carte IN). The OR of all joined quarantaine
            /// flags must be 0, so a row is dropped when any joined table has a nonzero flag.
            /// </summary>
            [Description("Achats du membre {0}")]
            [SqlQuery("SELECT e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,n1.libelle,n2.libelle,n3.libelle,n4.libelle,dv.no_detvte,COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod FROM detvte AS dv LEFT JOIN vendeur AS v USING(no_vendeur) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS m ON(e.no_magasin = m.no_magasin) FULL JOIN critmod as co USING(no_critmod) LEFT JOIN niveau1 as n1 USING(no_niveau1) LEFT JOIN niveau2 as n2 USING(no_niveau2) LEFT JOIN niveau3 as n3 USING(no_niveau3) LEFT JOIN niveau4 as n4 USING(no_niveau4) FULL JOIN article AS a USING(no_article) LEFT JOIN sous_famille AS sf USING(no_sous_famille) LEFT JOIN modele AS mo USING(no_modele) LEFT JOIN marque AS mar USING(no_marque) LEFT JOIN libtaille as lt ON(a.no_libtaille = lt.no_libtaille)  FULL JOIN  libelleproduit as lp USING(no_libelleproduit) WHERE (l.no_carte IN({0})) AND (( COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0) ) = 0) GROUP BY e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,dv.no_detvte, COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod")]
            AchatsMembre,

            [Description("Comptes du membre {0}")]
            [SqlQuery("SELECT e.date_vte,r.type_reg,r.libelle,mod.rg, mag.t_symbole,mag.code_magasin, mag.nom,mag.ville,mag.t_nomsociete,CASE WHEN mod.no_bon is null THEN '' ELSE (SELECT cod.code FROM bon AS b LEFT JOIN code AS cod ON (b.no_code = cod.no_code) WHERE b.no_bon = mod.no_bon) END,mod.date_dif,e.caisse,COALESCE(l.n_debit, 0),mod.no_modreg,COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) FROM modreg AS mod LEFT JOIN reglement AS r USING(no_reglement) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS mag USING(no_magasin) WHERE (l.no_carte IN({0})) AND (( COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) ) = 0)")]
            ComptesMembre,

            /// <summary>
            /// Uses the same joins, card filter and quarantine test as AchatsMembre; only the
            /// description differs.
            /// </summary>
            [SqlQuery("SELECT e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,n1.libelle,n2.libelle,n3.libelle,n4.libelle, dv.no_detvte,COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod FROM detvte AS dv LEFT JOIN vendeur AS v USING(no_vendeur) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS m ON(e.no_magasin = m.no_magasin) FULL JOIN critmod as co USING(no_critmod) LEFT JOIN niveau1 as n1 USING(no_niveau1) LEFT JOIN niveau2 as n2 USING(no_niveau2) LEFT JOIN niveau3 as n3 USING(no_niveau3) LEFT JOIN niveau4 as n4 USING(no_niveau4) FULL JOIN article AS a USING(no_article) LEFT JOIN sous_famille AS sf USING(no_sous_famille) LEFT JOIN modele AS mo USING(no_modele) LEFT JOIN marque AS mar USING(no_marque) LEFT JOIN libtaille as lt ON(a.no_libtaille = lt.no_libtaille)  FULL JOIN  libelleproduit as lp USING(no_libelleproduit) WHERE (l.no_carte IN({0})) AND (( COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0) ) = 0) GROUP BY e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,dv.no_detvte, COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod")]
            [Description("Achats de la famille client avec le chef {0}")]
            AchatsFamilleClient,

            /// <summary>
            /// Payment lines for the cards in {0}. A voucher code is looked up by subquery only
            /// when mod.no_bon is set; otherwise the column is an empty string.
            /// </summary>
            [Description("Comptes de la famille client avec le chef {0}")]
            [SqlQuery("SELECT e.date_vte,r.type_reg,r.libelle,mod.rg, mag.t_symbole,mag.code_magasin, mag.nom,mag.ville,mag.t_nomsociete,CASE WHEN mod.no_bon is null THEN '' ELSE (SELECT cod.code FROM bon AS b LEFT JOIN code AS cod ON (b.no_code = cod.no_code) WHERE b.no_bon = mod.no_bon) END,mod.date_dif,e.caisse,COALESCE(l.n_debit, 0),mod.no_modreg,COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) FROM modreg AS mod LEFT JOIN reglement AS r USING(no_reglement) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS mag USING(no_magasin) WHERE (l.no_carte IN({0})) AND (( COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) ) = 0)")]
            ComptesFamilleClient,



            /// <summary>
            /// {0} is one critmod number and {1} a list of store numbers. date1er is the earliest
            /// delivery date among order lines with a quantity still outstanding, and rows are
            /// sorted by store code and then size order.
            /// </summary>
            [SqlQuery(@"SELECT m.code_magasin, m.nom, m.ville, m.t_nomsociete, a.stock -a.qrev as stock, a.cde, (SELECT MIN(l.date_liv) FROM detcde AS d LEFT JOIN ligcde AS l ON(d.no_ligcde = l.no_ligcde) LEFT JOIN entcde AS e ON (l.no_entcde = e.no_entcde) WHERE d.no_article = a.no_article AND e.quarantaine = 0 AND (d.qt_cde - d.qt_liv - d.qt_ann) > 0) AS date1er, a.qvt, lt.libelle, lt.no_libtaille, m.no_magasin, lt.ordre FROM article AS a LEFT JOIN libtaille AS lt ON (a.no_libtaille = lt.no_libtaille) LEFT JOIN magasin AS m ON(a.no_magasin= m.no_magasin) WHERE a.no_critmod = {0} AND m.quarantaine = 0 and a.no_magasin IN({1}) GROUP BY a.stock, a.cde, lt.ordre, lt.libelle, lt.no_libtaille, a.no_magasin, m.code_magasin, m.nom, m.ville, m.t_nomsociete, m.no_magasin,  a.no_article ORDER BY m.code_magasin, lt.ordre")]
            [Description("Stock et commandes du critmod {0}")]
            StockCdeCritMod
        }

        /// <summary>
        /// Carries the SQL text for an enum member. Its {n} placeholders are filled with parameter
        /// names, not values.
        /// </summary>
        public class SqlQueryAttribute : System.Attribute
        {
            public string SqlQuery;
            public SqlQueryAttribute(string Query)
            {
                this.SqlQuery = Query;
            }
        }

        /// <summary>
        /// Result rows: one string array per database row, one string per column, in SELECT order.
        /// </summary>
        public class LiveResults : SerializableXml<LiveResults>
        {
            public List<string[]> lignes;
        }
    }
}
