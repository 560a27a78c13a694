/*
 * Purges rows flagged for quarantine from each data table that has a quarantaine column, then
 * removes barcode rows no longer referenced. Balayage builds the working table list in _Schema and
 * calls Passe repeatedly; a pass deletes flagged rows one key at a time and ignores failed
 * deletes, so a row blocked by a reference can go in a later pass once what points to it is gone.
 * Passes stop when one deletes nothing, and the returned count covers only these quarantine
 * deletions, not the barcode cleanup.
 */
using System;
using System.Text;
using RepCommon;
using TemplateObjet;
using logger;

namespace RenviNex.Utilitaire
{
    public class Balai
    {
        /// <summary>
        /// Name of the flag column; a row is purged when its value is 1.
        /// </summary>
        private const string Quarantaine = "quarantaine";

        /// <summary>
        /// Working list for Passe, rebuilt on each Balayage call.
        /// </summary>
        private InfoTables _Schema;

        public Balai()
        {
        }

        public int Balayage(ProgressTraitment BalayageTraitment, System.Data.IDbConnection SqlConnection, RepEnvironment repEnv, InfoTables Schema)
        {
            _Schema = new InfoTables();

            foreach (InfoTable t in Schema)
                if ((t.Champs.ReturnPos(Quarantaine) != -1) && (t.TypeTable == TypeTable.Data))
                    _Schema.Add(t);

            var critmod = _Schema.ReturnObject("critmod");
            var modele = _Schema.ReturnObject("modele");

            _Schema.Remove(critmod);
            _Schema.Remove(modele);

            //Ajoute les deux element comme derniers de la liste pour assurer qu'il sont en fin de liste pour une erreur de violation de clès étrangère
            _Schema.Add(critmod);
            // Passe walks _Schema in order, so critmod is tried before modele within each pass.
            _Schema.Add(modele);

            int NbLigneSupp = 0;
            int l = 0;
            int iPasse = 0;
            // Example: passes deleting 5, then 2, then 0 rows end after the third pass and add 7
            // to the result. CancelCheck runs before each pass, so a cancel takes effect between
            // passes.
            do
            {
                iPasse++;
                BalayageTraitment.CancelCheck();
                using (BalayageTraitment.Logs.DoAndLog(@"Suppression des données en quarantaine, passe n°{0}...",iPasse))
                {
                    l = Passe(SqlConnection);
                    NbLigneSupp += l;
                    BalayageTraitment.Logs.Info("{0} données supprimées!", l);
                }
            } while (l != 0);

            {
                long Balai = 0;

                // Counts barcode rows to remove, only for the log; the DELETE below repeats the
                // same WHERE. A code row qualifies if its code is null, or if it matches the
                // article, client, voucher or seller condition from ConditionCode yet has no row
                // in critcode, codecarte, bon or vendeur respectively.
                var sql = "SELECT count(*) FROM code WHERE code is null ";
                sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN critcode AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL) ", ConditionCode.RetourWhereArticle("c"));
                sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN codecarte AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereClient("c"));
                sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN bon AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereBon("c"));
                sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN vendeur AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereVendeur("c"));

                try
                {
                    var Cmd = SqlConnection.CreateCommand();
                    // 10800 seconds is three hours.
                    Cmd.CommandTimeout = 10800;
                    Cmd.CommandText = sql;
                    Balai = Convert.ToInt64(Cmd.ExecuteScalar());
                }
                catch (Exception e)
                {
                    // The SQL text travels with the error so the failing statement can be
                    // identified.
                    throw new UEG_Exception(e, (int)TemplateObjet.CstError.ERR_UNKNOW, sql);
                }

                using (BalayageTraitment.Logs.DoAndLog(@"Suppression des codes barres inutile : {0}", Balai))
                {
                    sql = "DELETE FROM code WHERE code is null ";
                    sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN critcode AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL) ", ConditionCode.RetourWhereArticle("c"));
                    sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN codecarte AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereClient("c"));
                    sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN bon AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereBon("c"));
                    sql += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN vendeur AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)", ConditionCode.RetourWhereVendeur("c"));
                    try
                    {
                        var Cmd = SqlConnection.CreateCommand();
                        Cmd.CommandTimeout = 10800;
                        Cmd.CommandText = sql;
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new UEG_Exception(e, (int)TemplateObjet.CstError.ERR_UNKNOW, sql);
                    }
                }
            }

            return NbLigneSupp;
        }

        /// <summary>
        /// Deletes flagged rows for each table in _Schema and returns the total of rows the deletes
        /// reported. One command object is reused, its text switched from the SELECT to each
        /// DELETE.
        /// </summary>
        private int Passe(System.Data.IDbConnection sqlConnection)
        {
            int Nb = 0;
            try
            {
                var Cmd = sqlConnection.CreateCommand();
                foreach (InfoTable Table in _Schema)
                {
                    if ((Table.Champs.ReturnPos(Quarantaine) != -1) && (Table.TypeTable == TypeTable.Data))
                    {
                        // For the article table this gives the condition article.quarantaine = 1,
                        // and keys are read from no_article.
                        string Sql = string.Format("{0}.{1} = {2}", Table.Table.ToLower(), Quarantaine, 1);
                        Cmd.CommandText = string.Format("SELECT no_{0} FROM {0} WHERE {1}", Table.Table.ToLower(), Sql);
                        // Keys are collected and the reader closed before any DELETE runs on the
                        // same command.
                        var RDTR = new System.Collections.Generic.List<string>();
                        // A read failure is swallowed, keeping the keys read so far; the table
                        // then gets only those deletes in this pass.
                        try
                        {
                            System.Data.IDataReader sr = new DataZalvaren(Cmd.ExecuteReader());
                            try
                            {
                                while (sr.Read())
                                {
                                    RDTR.Add(sr.GetString(0));
                                }
                            }
                            finally
                            {
                                sr.Close();
                            }
                        }
                        catch
                        {
                        }
                        // The "{0}" argument survives as a literal placeholder, giving e.g. DELETE
                        // FROM article WHERE no_article = '{0}', filled per key below.
                        string sql = string.Format("DELETE FROM {0} WHERE no_{0} = '{1}'", Table.Table.ToLower(), "{0}");

                        foreach (var FKey in RDTR)
                        {
                            // A failed delete, such as a row still referenced elsewhere, is
                            // ignored; the row keeps its flag and is retried next pass.
                            try
                            {
                                // Single quotes are doubled so the key stays inside the quoted
                                // literal: O'K becomes O''K.
                                Cmd.CommandText = string.Format(sql, FKey == null ? FKey : FKey.Replace("'", "''"));
                                Nb += Cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An UEG_Exception carrying ERR_UNKNOW passes through unchanged; any other error
                // is reported as BAL_ERR_TABLEINCONNUE.
                if (ex is UEG_Exception)
                {
                    if ((ex as UEG_Exception).UError.IdErr == (int)CstError.ERR_UNKNOW) throw;
                    throw new UEG_Exception(ex, (int)CstError.BAL_ERR_TABLEINCONNUE);
                }
                throw new UEG_Exception(ex, (int)CstError.BAL_ERR_TABLEINCONNUE);

            }
            return Nb;
        }
    }
}
