/*
 * For one no_critmod value, fills in missing sale prices when the daemon is flagged IsTLR. A first
 * query finds articles of that critmod that have no soldeprix row for their store's soldemagasin,
 * while some article of the same critmod already has a price under the same soldeentete. For each
 * such article, a second query copies p/pvs pairs and quarantaine from one matching soldeprix row.
 * Each copy becomes an InstInsertToUpdateMagic, grouped by no_magasin and handed to AddDifferer
 * once per store. The instruction is then switched to Update, and its NoReturn is registered.
 */
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace RenviNex
{
    public class InsAddSolde : RenviNex.Replication.InstInsToUpdate
    {
        /// <summary>
        /// Number of p/pvs column pairs read from soldeprix. Both the SELECT lists and the column
        /// indexes in the reader depend on it, so it must match the table's columns.
        /// </summary>
        private const int MaxP100 = 6;

        /// <summary>
        /// One row from the first query: the article lacking a price, plus the soldemagasin,
        /// soldeentete and magasin it would be priced for.
        /// </summary>
        private class _Article
        {
            public string No_Article = "";
            public string No_SoldeMagasin = "";
            public string No_SoldeEntete = "";
            public string No_Magasin = "";
        }

        public InsAddSolde()
            : base()
        {

        }

        /// <summary>
        /// Targets the soldeprix table with a single no_critmod field; _WriteSql reads this value
        /// back to build its queries.
        /// </summary>
        public InsAddSolde(string No_CritMod)
            : base("soldeprix", new Replication.Field[] { new Replication.Field("no_critmod", No_CritMod) })
        {

        }

        protected internal override void _WriteSql(Replication.Operation Operation, double Version, Replication.NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            Replication.NoReturn NoReturn = new global::RenviNex.Replication.NoReturn(this, _Table);

            if (TypeInstruction == RepCommon.TypeInstruction.Update)
            {
                // The key change happens only when the instruction arrives as an Update, and
                // before any lookup. TypeInstruction is forced to Update further down whatever its
                // value here.
                _ChangeNumeroKey();
            }

            if (_Operation._Environment.Daemon.IsTLR)
            {
                bool PM = false;
                // Comes from the field passed by the second constructor and is formatted straight
                // into every query below.
                string No_CritMod = _Fields.ValeurChamp("no_critmod");

                StringBuilder SQLArticle = new StringBuilder();

                SQLArticle.Append("SELECT a.no_article, c.pm, sm.no_soldemagasin, sm.no_soldeentete, a.no_magasin ");
                SQLArticle.Append("FROM critmod AS c ");
                SQLArticle.Append("LEFT JOIN article AS a ON(a.no_critmod = c.no_critmod) ");
                SQLArticle.Append("LEFT JOIN soldemagasin AS sm ON(a.no_magasin = sm.no_magasin) ");
                SQLArticle.Append("LEFT JOIN soldeentete AS se ON(sm.no_soldeentete = se.no_soldeentete) ");
                // The two subqueries keep only store groups where this article has no soldeprix
                // row yet, but at least one article of the same critmod already has one under the
                // same soldeentete. Those are the gaps the code fills.
                SQLArticle.AppendFormat("WHERE c.no_critmod = {0} ", No_CritMod);
                SQLArticle.Append(" and (SELECT count(*) FROM soldeprix AS sp1 WHERE sp1.no_article = a.no_article AND sp1.no_soldemagasin = sm.no_soldemagasin) =  0 AND ");
                SQLArticle.AppendFormat("(SELECT count(*) FROM soldeprix AS sp1 LEFT JOIN soldemagasin AS sm1 ON(sm1.no_soldemagasin = sp1.no_soldemagasin) WHERE sp1.no_article IN (SELECT no_article FROM article WHERE no_critmod = {0}) AND sm1.no_soldeentete = sm.no_soldeentete) <> 0", No_CritMod);

                List<_Article> listArticle = new List<_Article>();

                SQLDirectReader R1 = new SQLDirectReader(_Operation._SqlConnection, SQLArticle.ToString());
                // The reader pushes its results through this callback during Execute, so
                // listArticle is only filled once Execute returns.
                R1.DatasTraitment += delegate (SQLDirectReader sender, SQLReaderResult data)
                {
                    while (data.DataReader.Read())
                    {
                        _Article data1 = new _Article();
                        data1.No_Article = data.DataReader.GetString(0);
                        PM = data.DataReader.GetBoolean(1);
                        data1.No_SoldeMagasin = data.DataReader.GetString(2);
                        data1.No_SoldeEntete = data.DataReader.GetString(3);
                        data1.No_Magasin = data.DataReader.GetString(4);

                        listArticle.Add(data1);
                    }
                };
                R1.Execute(_Operation.OperationProgressTraitment);

                // No rows means nothing to copy: no instruction is queued and the method goes
                // straight to the Update switch.
                if (listArticle.Count > 0)
                {
                    // Maps no_magasin to the instructions for that store, so each store gets a
                    // single deferred batch.
                    Dictionary<string, Replication.Instructions> instruction = new Dictionary<string, Replication.Instructions>();

                    foreach (_Article article in listArticle)
                    {
                        SQLArticle = new StringBuilder();

                        // Four LIMIT 1 lookups are joined with UNION, and each requires the same
                        // pva as the target article. They search the same soldemagasin and
                        // critmod, the same soldeentete and critmod, the same soldemagasin across
                        // critmods sharing the same no_modele, and finally the same soldeentete
                        // across that modele.
                        SQLArticle.Append("(SELECT 1 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            SQLArticle.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }
                        SQLArticle.Append("sp.quarantaine ");
                        SQLArticle.Append("FROM soldeprix AS sp ");
                        SQLArticle.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        SQLArticle.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        SQLArticle.AppendFormat("WHERE sm.no_soldemagasin = {0} and a.no_critmod = {1} AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", article.No_SoldeMagasin, No_CritMod, article.No_Article);
                        SQLArticle.Append(" LIMIT 1)");
                        SQLArticle.Append(" UNION ");
                        SQLArticle.Append("(SELECT 2 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            SQLArticle.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }
                        SQLArticle.Append("sp.quarantaine ");
                        SQLArticle.Append("FROM soldeprix AS sp ");
                        SQLArticle.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        SQLArticle.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        SQLArticle.AppendFormat("WHERE sm.no_soldeentete = {0} and a.no_critmod = {1} AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", article.No_SoldeEntete, No_CritMod, article.No_Article);
                        SQLArticle.Append(" LIMIT 1)");
                        SQLArticle.Append(" UNION ");
                        SQLArticle.Append("(SELECT 3 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            SQLArticle.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }
                        SQLArticle.Append("sp.quarantaine ");
                        SQLArticle.Append("FROM soldeprix AS sp ");
                        SQLArticle.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        SQLArticle.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        SQLArticle.AppendFormat("WHERE sm.no_soldemagasin = {0} and a.no_critmod IN((SELECT no_critmod FROM critmod WHERE no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {1}))) AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", article.No_SoldeMagasin, No_CritMod, article.No_Article);
                        SQLArticle.Append(" LIMIT 1)");
                        SQLArticle.Append(" UNION ");
                        SQLArticle.Append("(SELECT 3 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            SQLArticle.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }
                        SQLArticle.Append("sp.quarantaine ");
                        SQLArticle.Append("FROM soldeprix AS sp ");
                        SQLArticle.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        SQLArticle.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        SQLArticle.AppendFormat("WHERE sm.no_soldeentete = {0} and a.no_critmod IN((SELECT no_critmod FROM critmod WHERE no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {1}))) AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", article.No_SoldeEntete, No_CritMod, article.No_Article);
                        SQLArticle.Append(" LIMIT 1)");

                        // Stays empty unless the lookup returns a row, so its Count tells whether
                        // a price source was found.
                        Replication.Fields fields = new global::RenviNex.Replication.Fields();

                        R1 = new SQLDirectReader(_Operation._SqlConnection, SQLArticle.ToString());
                        R1.DatasTraitment += delegate (SQLDirectReader sender, SQLReaderResult data)
                        {
                            while (data.DataReader.Read())
                            {
                                // Starts at 1 because column 0 is the type tag. With MaxP100 = 6,
                                // pair i = 1 reads columns 1 and 2, pair i = 6 reads 11 and 12,
                                // and quarantaine is column 13.
                                int i1 = 1;
                                for (int i = 1; i <= MaxP100; i++)
                                {
                                    fields.Add(new RenviNex.Replication.Field(string.Format("p{0}", i), data.DataReader.GetDecimal(i1++)));
                                    fields.Add(new RenviNex.Replication.Field(string.Format("pvs{0}", i), data.DataReader.GetDecimal(i1++)));
                                }
                                fields.Add(new RenviNex.Replication.Field("quarantaine", data.DataReader.GetInt32(i1++)));

                                // Only the first row returned is copied, so at most one set of
                                // prices is taken per article.
                                break;
                            }
                        };
                        R1.Execute(_Operation.OperationProgressTraitment);

                        if (fields.Count > 0)
                        {
                            // The copied prices are retargeted at the article and soldemagasin
                            // that lacked a row, so the new instruction writes to the missing key
                            // rather than to the source row.
                            fields.Add(new Replication.Field("no_article", article.No_Article));
                            fields.Add(new Replication.Field("no_soldemagasin", article.No_SoldeMagasin));

                            R1.Execute(_Operation.OperationProgressTraitment);

                            Replication.InstInsertToUpdateMagic instructionSoldePrix = new global::RenviNex.Replication.InstInsertToUpdateMagic("soldeprix", fields);

                            // Each generated instruction gets its own replicator id before it is
                            // queued.
                            instructionSoldePrix.NewIdReplicateur();

                            // Creates the batch on the first article for a store. Later articles
                            // of the same store are appended to it.
                            if (!instruction.ContainsKey(article.No_Magasin))
                            {
                                instruction.Add(article.No_Magasin, new Replication.Instructions());
                            }
                            instruction[article.No_Magasin].Add(instructionSoldePrix);
                        }
                    }

                    foreach (var dicoInstruction in instruction)
                    {
                        // Queues one deferred batch per store under the SoldeGenerationArticle
                        // tag, passing the store number as the key.
                        AddDifferer(Replication.TagOperation.SoldeGenerationArticle, dicoInstruction.Value, dicoInstruction.Key, false, 30);
                    }
                }
            }

            // Set after the IsTLR block, so the instruction is always emitted as an Update, even
            // when it was built as an insert.
            TypeInstruction = RepCommon.TypeInstruction.Update;

            // The NoReturn built at the start, for this instruction and its table, is registered
            // on every path, whether or not any price was generated.
            NoReturns.Add(NoReturn);
        }
    }
}
