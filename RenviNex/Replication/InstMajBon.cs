/*
 * Recomputes how many times a voucher in table bon has come back and when it was last used, then
 * writes both onto the bon row. _WriteSql sets up the environment and swaps temporary keys. It
 * then reads the voucher's payment lines, grouped by code, validity date and payment type. For
 * each row it logs the count and checks for expiry, and builds an UPDATE statement. The UPDATE
 * runs once the read ends, then the instruction is marked Replica and its NoReturn is added to the
 * caller's list.
 */
namespace RenviNex.Replication
{
    using logger;
    using LoadResources;
    using NetworkLayer;
    using RepCommon;
    using RepGestionSQL;
    using System;
    using System.Data;
    using System.Text;

    /// <summary>
    /// Instruction on table bon keyed by the single field no_bon.
    /// </summary>
    public class InstMajBon : InstructionIU
    {
        /// <summary>
        /// Set through the constructors' optional argument and false otherwise.
        /// </summary>
        public bool Annulation = false;

        public InstMajBon()
        {
        }

        /// <summary>
        /// The voucher number becomes the only field, no_bon, which _WriteSql reads back with
        /// ValeurChamp.
        /// </summary>
        public InstMajBon(string No_Interne, bool annulation = false)
            : base("bon", new Field[]{new Field("no_bon", No_Interne)})
        {
            Annulation = annulation;
        }

        /// <summary>
        /// Same as the string overload, with a numeric voucher number.
        /// </summary>
        public InstMajBon(long No_Interne, bool annulation = false)
            : base("bon", new Field[] { new Field("no_bon", No_Interne) })
        {
            Annulation = annulation;
        }

        /// <summary>
        /// Retourne la requête Sql de l'instruction.
        /// </summary>
        /// <returns>Requête Sql.</returns>
        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Ecrit l'instruction dans la base cliente.
        /// </summary>
        /// <param name="Operation">Opération les tables virtuelles associées.</param>
        /// <param name="NoReturns">Tableau où sera ajouté les nouvelles valeurs de retours.</param>
        /// <param name="Version">Version de ZalvarenV2 gérer par l'opération.</param>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn Return = new NoReturn(this, Table);

            // Changement éventuelle des clefs temporaires en clefs définitives
            _ChangeNumeroKey();

            // The business context supplies the reader callback and the logs used below.
            ContexteMetier contextemetier = GetContexteMetier(Operation);

            string Commandbon = "";
            // Per group, the SUM counts +1 for each non-quarantined payment line with rg > 0 and
            // -1 otherwise. Two payments and one refund give 1. Only payment types ra, rc, rr, rp,
            // rb and rh are kept. Column 3 is the latest sale date over positive, non-cancelled
            // lines of the voucher, so it is the same on every group.
            string commande = string.Format(@"SELECT 
                                            SUM(CASE WHEN mr.rg > 0 THEN 1 ELSE -1 END), 
                                            c.code, b.date_validite, 
                                            (SELECT MAX(ee.date_vte) 
                                                FROM modreg AS mr 
                                                LEFT JOIN ligvte AS l USING(no_ligvte) 
                                                LEFT JOIN bon AS b USING(no_bon) 
                                                LEFT JOIN code AS c USING(no_code)                                                 
                                                LEFT JOIN entvte AS ee USING(no_entvte) 
                                                WHERE mr.no_bon = '{0}' AND mr.quarantaine = 0 and l.annulation = false and mr.rg > 0) , r.type_reg
                                            FROM modreg AS mr 
                                            LEFT JOIN reglement as r USING(no_reglement)
                                            LEFT JOIN ligvte AS l USING(no_ligvte) 
                                            LEFT JOIN bon AS b USING(no_bon) 
                                            LEFT JOIN code AS c USING(no_code)                                             
                                            LEFT JOIN entvte AS e USING(no_entvte) 
                                            WHERE mr.no_bon = '{0}' AND mr.quarantaine = 0 and r.type_reg IN('ra','rc','rr','rp','rb','rh') 
                                            GROUP BY c.code, b.date_validite, r.type_reg", _Fields.ValeurChamp("no_bon"));
            try
            {
                // Runs once per result row; each row overwrites Commandbon, so the statement built
                // from the last row read is the one executed.
                contextemetier.SQLReader(commande, data =>
                {
                    int n_retour = data.DataReader.GetInt32(0);

                    // date_retour is filled only when the count is positive and a latest sale date
                    // exists; otherwise it is set to null. In the format, {0} is the count, {1}
                    // the voucher and {2} the date.
                    if (n_retour > 0 && !data.DataReader.IsDBNull(3))
                    {
                        Commandbon = String.Format("UPDATE bon SET n_retour = '{0}', date_retour = '{2}' WHERE no_bon = '{1}'",
                                        n_retour, _Fields.ValeurChamp("no_bon"), StringSQL.FormatSQLDate(data.DataReader.GetDateTime(3)));
                    }
                    else
                    {
                        Commandbon = String.Format("UPDATE bon SET n_retour = '{0}', date_retour = null WHERE no_bon = '{1}'",
                                        n_retour, _Fields.ValeurChamp("no_bon"));
                    }

                    using (contextemetier.UseLog("bon", true, false, false, false))
                    {
                        // Payment type rb gets no audit entry, but the warning below is always
                        // written.
                        if (data.DataReader.GetString(4) != "rb")
                            contextemetier.Logs.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.UtilisationBon, 
                                LoadPack.StringFormat("Le bon [{1}] est revenu {0} fois", n_retour, TemplateObjet.API.FormatString.FormatageCodeBarre(data.DataReader.GetString(1).Trim())));

                        contextemetier.Logs.Warning(LoadPack.StringFormat("Le bon [{1}] est revenu {0} fois", n_retour, TemplateObjet.API.FormatString.FormatageCodeBarre(data.DataReader.GetString(1).Trim())));
                    }

                    // If the voucher is valid until 10 March and was last used on 12 March, a
                    // validity warning is logged.
                    if (!data.DataReader.IsDBNull(2) && !data.DataReader.IsDBNull(3))
                    {
                        DateTime dv = data.DataReader.GetDateTime(2);
                        DateTime md = data.DataReader.GetDateTime(3);
                        if (dv < md)
                        {
                            using (contextemetier.UseLog("bon", true, false, false, false))
                                contextemetier.Logs.Warning(LoadPack.StringFormat("Le bon [{1}] valable jusqu'au {2:d} n'était plus valide à la date du {0:d}", md,
                                    TemplateObjet.API.FormatString.FormatageCodeBarre(data.DataReader.GetString(1).Trim()), dv));
                        }
                    }
                });
            }
            catch (Exception E)
            {
                // Any read or callback failure is wrapped with the query text.
                throw new UEG_Exception(E, 16777284, commande);
            }

            // Stays empty when the query returned no row, and then bon is not updated.
            if (Commandbon.Length > 0)
            {
                try
                {
                    _Execute(Commandbon);
                }
                catch (Exception E)
                {
                    throw new UEG_Exception(E, 16777285, Commandbon);
                }
            }

            TypeInstruction = TypeInstruction.Replica;
            NoReturns.Add(Return);
        }
    }
}
