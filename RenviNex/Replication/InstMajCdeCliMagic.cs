/*
 * Links a sale line (ligvte) to a customer order header (si_entcdecli), then applies the line's
 * unallocated quantities to that order. After the base link insert, _WriteSql lists the sale
 * details that still carry quantity. It matches each one against order detail lines with the same
 * criterion and size label that have quantity outstanding, and moves quantity with paired UPDATEs.
 * Finally, if anything moved, it sets the order state to fully or partly validated and logs that.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RepCommon;
using logger;
using RepGestionSQL;

namespace RenviNex.Replication
{
    public class InstMajCdeCliMagic : InstInsertLienMagic
    {
        public InstMajCdeCliMagic() : base() { }
        public InstMajCdeCliMagic(string No_Interne, string No_LigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), new Field("no_ligvte", No_LigVte) }, false) { }
        /// <summary>
        /// The second constructor passes the sale line as a MagicField instead of plain text. Both
        /// constructors target ligvtecdecli.
        /// </summary>
        public InstMajCdeCliMagic(string No_Interne, MagicField NumeroLigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), NumeroLigVte }, false) { }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {

            // The base class writes the link row first. The keys are then renumbered, so the two
            // values read below come from the renumbered fields.
            base._WriteSql(Operation, Version, NoReturns);


            _ChangeNumeroKey();


            ContexteMetier Ctx = GetContexteMetier(Operation);


            string No_LigVte = Fields.ValeurChamp("no_ligvte");
            string No_Interne = Fields.ValeurChamp("no_si_entcdecli");
            //il faut prendre en compte qteres, c'est à dire ecarter les articles commandés qui ont été totalement sortis.
            List<_detvte> LstDetvte = new List<_detvte>();


            // Selects the details of this sale line that have an article, criterion and size label
            // and a non-zero qt_vte - qteres. ABS keeps negative remainders as well.
            string SQL = $"SELECT d.qt_vte - d.qteres, d.no_detvte, d.no_critmod, a.no_libtaille FROM detvte AS d LEFT JOIN article AS a ON(d.no_article = a.no_article) WHERE d.no_article IS NOT null AND d.no_critmod IS NOT null AND a.no_libtaille IS NOT null AND d.no_ligvte = '{No_LigVte}' AND ABS(d.qt_vte - d.qteres) > 0";

            System.Data.IDbCommand cmd = _Operation._SqlConnection.CreateCommand();
            cmd.CommandText = SQL;

            // The reader is closed in finally before the same command is reused. Any read failure
            // is rethrown as UEG_Exception 16777284 with the query.
            System.Data.IDataReader Drd = new DataZalvaren(cmd.ExecuteReader());
            try
            {
                while (Drd.Read())
                {
                    _detvte Detvte = new _detvte();
                    Detvte.Qte = Drd.GetInt32(0);
                    Detvte.No_Detvte = Drd.GetString(1);
                    Detvte.No_CritMod = Drd.GetString(2);
                    Detvte.No_LibTaille = Drd.GetString(3);

                    LstDetvte.Add(Detvte);
                }
            }
            catch (Exception e)
            {
                throw new UEG_Exception(e, 16777284, SQL);
            }
            finally
            {
                Drd.Close();
            }


            if (LstDetvte.Count > 0)
            {
                bool Modifier = false;
                foreach (_detvte Detvte in LstDetvte)
                {
                    // For the current detail, selects lines of this order with the same criterion
                    // and size label whose outstanding-quantity expression is above 0.
                    SQL = $"SELECT d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)), d.no_si_detcdecli  FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) LEFT JOIN article AS a ON(d.no_article = a.no_article) LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) WHERE l.no_si_entcdecli = {No_Interne} and l.no_critmod = {Detvte.No_CritMod} and a.no_libtaille = {Detvte.No_LibTaille} and d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)) > 0";

                    List<string> LstSQL = new List<string>();
                    cmd.CommandText = SQL;
                    Drd = new DataZalvaren(cmd.ExecuteReader());
                    try
                    {
                        while (Drd.Read())
                        {
                            int Qte = Drd.GetInt32(0);
                            long No_SiDetCdeCli = Drd.GetInt64(1);
                            int QteOp = 0;

                            // Each order line takes the smaller of the detail's remaining quantity
                            // and the line's outstanding quantity. Example: with 5 remaining and
                            // lines of 3 and 4, they take 3 then 2, leaving 0; any further line
                            // gets an UPDATE of 0.
                            if (Detvte.Qte <= Qte)
                            {
                                QteOp = Detvte.Qte;
                            }
                            else
                            {
                                QteOp = Qte;
                            }
                            // qteres on the detail and qte_exp on the order line rise by the same
                            // amount. These statements are only collected here and run after the
                            // reader is closed, because they reuse the same command.
                            LstSQL.Add($"UPDATE detvte SET qteres = qteres + ({QteOp}) WHERE no_detvte = '{Detvte.No_Detvte}'");
                            LstSQL.Add($"UPDATE si_detcdecli SET qte_exp = qte_exp + ({QteOp}) WHERE no_si_detcdecli = '{Drd.GetString(1)}'");


                            Detvte.Qte = Detvte.Qte - QteOp;
                        }
                    }
                    catch (Exception e) { throw new UEG_Exception(e, 16777284, SQL); }
                    finally { Drd.Close(); }

                    foreach (string SQLTemp in LstSQL)
                    {
                        Modifier = true;
                        cmd.CommandText = SQLTemp;
                        // Each collected UPDATE must affect at least one row, or UEG_Exception
                        // 16777285 is thrown. Modifier records that at least one ran.
                        if (cmd.ExecuteNonQuery() < 1) throw new UEG_Exception(16777285, SQLTemp);
                    }
                }


                if (Modifier)
                {
                    // The order state is recomputed only when something moved. A total outstanding
                    // of 0 or less, with COALESCE turning no rows into 0, sets VALIDEE; any
                    // positive total sets VALIDEE_MANQUE.
                    SQL = $"SELECT COALESCE(SUM(d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde))), 0) FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) WHERE l.no_si_entcdecli = '{No_Interne}' AND d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)) > 0 ";

                    cmd.CommandText = SQL;
                    // Any failure in this block, including 16777285, is rethrown as UEG_Exception
                    // 16777284 carrying the sum query.
                    try
                    {
                        string Commentaire = "";
                        string SQLTemp = "UPDATE si_entcdecli SET etat = {1} WHERE no_si_entcdecli = '{0}'";

                        if (System.Convert.ToInt64(cmd.ExecuteScalar()) <= 0)
                        {
                            SQLTemp = string.Format(SQLTemp, No_Interne, (int)TRAITEMENT_CDES.VALIDEE);
                            Commentaire = string.Format("Validation complète de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, new object[] { No_Interne }));
                        }
                        else
                        {
                            SQLTemp = string.Format(SQLTemp, No_Interne, (int)TRAITEMENT_CDES.VALIDEE_MANQUE);
                            Commentaire = string.Format("Validation partiel de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, new object[] { No_Interne }));
                        }

                        cmd.CommandText = SQLTemp;
                        if (cmd.ExecuteNonQuery() < 1) throw new UEG_Exception(16777285, SQLTemp);
                        
                        Ctx.Logs.Info(Commentaire);
                    }
                    catch (Exception e) { throw new UEG_Exception(e, 16777284, SQL); }
                }
            }

            TypeInstruction = TypeInstruction.InstructionVbCs;
        }

        /// <summary>
        /// Working copy of one sale detail. Qte is reduced by each quantity allocated to an order
        /// line.
        /// </summary>
        private class _detvte
        {
            public int Qte = 0;
            public string No_Detvte = "";
            public string No_CritMod = "";
            public string No_LibTaille = "";
        }
    }
}
