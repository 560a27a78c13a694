/*
 * Replication instructions for three cases. InstMajDetvteMagic resolves a sale line's barcode to
 * the shop's article. It may queue nested instructions (create the article, or set a sub-family)
 * and loop until the data is settled. It then records the sale in the article counters, marks the
 * line with maj = 2, and logs stock or model warnings. InsUpdateSurLeNUR forwards an update only
 * when the record number belongs to this terminal's NUR. MagasinQuarantaine refuses a new active
 * shop once the licence's shop count is reached, then defers to the base quarantine instruction.
 */
using IOLicence;
using Npgsql;
using LoadResources;
using logger;
using RepClient.Environnement;
using RepCommon;
using RenviNex.Fonctions;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;
using TemplateObjet.API;

namespace RenviNex.Replication
{
    /// <summary>
    /// Mise à jour d'article pour les ventes d'article jusqu'à la version 11.1.1.0
    /// </summary>
    public class InstMajDetvteMagic : InstructionIU
    {
        // Structure de correction des articles
        [NonSerialized]
        [XmlIgnore]
        public StuctureCorrection _StuctureCorrection;

        /// <summary>
        /// Correction settings for sale lines whose barcode is unknown. When Actif is true and
        /// No_Sous_Famille is not empty, such a line is given this sub-family instead of only being
        /// logged.
        /// </summary>
        public class StuctureCorrection
        {
            // Défini si l'article est bien à convertir, si false n'interroge pas l'article
            public Boolean Actif = true;
            /// <summary>
            /// An empty string turns the sub-family correction off, because _WriteSql checks it
            /// with != "".
            /// </summary>
            public string No_Sous_Famille = "";
        }

        public InstMajDetvteMagic()
        {
        }

        /// <summary>
        /// Targets the detvte row whose key field no_detvte holds the given internal number.
        /// </summary>
        public InstMajDetvteMagic(Int64 No_Interne)
            : base("detvte", new[] { new Field("no_detvte", No_Interne) })
        {
        }

        public InstMajDetvteMagic(MagicField Numero)
            : base("detvte", new Field[] { Numero })
        {
        }

        protected internal override String _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Effectue la correction d'article et met à jour les ventes.
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="Version"></param>
        /// <param name="NoReturns"></param>
        protected internal override void _WriteSql(Operation Operation, Double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            ContexteMetier ContexteMetier = GetContexteMetier(Operation);

            // The return record is built now but added to NoReturns only at the end, after both
            // updates have run.
            var Retour = new NoReturn(this, Table);
            _ChangeNumeroKey();

            this.GetUpdateMagicField(Operation, false, null, true);
            // Read after the key and field updates above, so this is the resolved internal number
            // that every SQL string below embeds.
            Int64 noDetvte = Convert.ToInt64(_Fields.ValeurChamp("no_detvte"));
            // Cancellation flag of the parent ligvte. The cast needs a boolean result, and the
            // flag is used only when the code is unknown and no sub-family correction applies.
            Boolean annulation = (Boolean)ContexteMetier.SQLReader(string.Format("SELECT annulation FROM ligvte LEFT JOIN detvte USING(no_ligvte) WHERE no_detvte = {0}", noDetvte));

            var warningModele = new List<string>();

            String CommandArticle = "";
            String CommandDetVte = "";
            String no_critmod = "";
            // Columns are read by position below: 0 code, 1 article number, 2 critmod, 3
            // libtaille, 4-8 shop, 9-11 date/till/debit, 12 maj, 13-15 qty and prices, 16 stock,
            // 17 qvt, 18 qvs, 19 pamp, 20 size label, 21 model flag, 22-24 the line's own
            // article/critmod/sub-family. Adding a column before any of these shifts every indexed
            // read.
            String sql = string.Format(
                @"SELECT DISTINCT d.code, a.no_article, cc.no_critmod, cc.no_libtaille, ma.no_magasin, ma.code_magasin, ma.nom, ma.ville, ma.t_nomsociete, e.date_vte, e.caisse, l.n_debit, d.maj, d.qt_vte, d.pv, d.pvt, a.stock, a.qvt, a.qvs, a.pamp, lt.libelle, m.flag, d.no_article, d.no_critmod, d.no_sous_famille, d.flag as flagd
FROM detvte AS d 
LEFT JOIN ligvte AS l USING(no_ligvte) 
LEFT JOIN entvte AS e USING(no_entvte) 
LEFT JOIN magasin AS ma USING(no_magasin) 
FULL JOIN code AS co ON(co.code = d.code AND {1}) 
LEFT JOIN critcode AS cc ON(co.no_code = cc.no_code) 
LEFT JOIN libtaille AS lt ON(cc.no_libtaille = lt.no_libtaille) 
LEFT JOIN article as a ON (cc.no_libtaille = a.no_libtaille and cc.no_critmod = a.no_critmod and a.no_magasin = ma.no_magasin)
LEFT JOIN critmod as c ON(c.no_critmod = cc.no_critmod)
LEFT JOIN modele as m ON(c.no_modele = m.no_modele)

WHERE d.no_detvte = '{0}'", noDetvte, RepCommon.ConditionCode.RetourWhereArticle("co"));

            // Branches that queue a nested instruction set this to false, so the loop runs again.
            // The next pass first writes the queued instructions and then re-reads the row in its
            // new state.
            Boolean sortir = true;
            do
            {
                // Execution des instructions imbriqué
                if (Instructions.Count > 0)
                {
                    // Nested instructions run before the query, so an article or sub-family queued
                    // in the previous pass is already in the database when the row is read again.
                    foreach (Instruction Iu in Instructions)
                    {
                        Iu._WriteSql(Operation, Version, NoReturns);
                    }
                }

                try
                {
                    // The callback only decides which commands to run and sets sortir. No UPDATE
                    // is executed until the loop has ended.
                    ContexteMetier.SQLReader(sql, (data) =>
                       {
                           IDataReader read = data.DataReader;
                           // A null code, or bit 4 set in the line's flag (e.g. flagd 6: 6 & 4 =
                           // 4), marks the line done with maj = 2 and leaves the article counters
                           // untouched.
                           if (read.IsDBNull(0) || (read.GetInt32(read.GetOrdinal("flagd")) & 4) == 4)
                           {
                               CommandDetVte = String.Format("UPDATE detvte SET maj = '{0}' WHERE no_detvte = '{1}'", 2, noDetvte);
                               ContexteMetier.Logs.Debug("Vente RFS : {0}", _Fields.ValeurChamp("no_detvte"));
                               sortir = true;
                               return;
                           }

                           // A null article number means no article exists for this code in the
                           // sale's shop.
                           if (read.IsDBNull(1))
                           {
                               // A null critmod or libtaille means the barcode itself matches no
                               // size of any model.
                               if (read.IsDBNull(2) || read.IsDBNull(3))
                               {
                                   ContexteMetier.Logs.Warning("{1}: Le code [{0}] est inexistant.", FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read));
					               // The sub-family correction applies only with a non-null
					               // StuctureCorrection that is active and has a non-empty
					               // sub-family.
					               if (_StuctureCorrection != null && _StuctureCorrection.Actif && _StuctureCorrection.No_Sous_Famille != "") {
                                       ContexteMetier.Logs.Warning("{0}: Modification en vente sous-famille pour analyse. (le ticket ne change pas)", InfoJournee(read));
                                       // First pass: the sub-family is empty, so an update is
                                       // queued and the loop repeats. On the second pass it is
                                       // filled, so the line takes the else branch and gets maj =
                                       // 2.
                                       if (read.IsDBNull(read.GetOrdinal("no_sous_famille")))
                                       {
                                           Instructions.Add(new InsUpdateMagic("detvte", new[] { new Field("no_sous_famille", _StuctureCorrection.No_Sous_Famille) }, _Fields.ValeurChamp("no_detvte")).NewIdReplicateur());
                                           sortir = false;
                                       }
                                       else
                                       {
                                           CommandDetVte = string.Format("UPDATE detvte SET maj = '{0}' WHERE no_detvte = '{1}'", 2, noDetvte);
                                           sortir = true;
                                       }
                                   }
                                   else
                                   {
                                       // With no correction, only cancelled sales are marked done.
                                       // Other lines keep their current maj value and get no
                                       // command.
                                       sortir = true;
                                       if (annulation)
                                       {
                                           CommandDetVte = String.Format("UPDATE detvte SET maj = '{0}' WHERE no_detvte = '{1}'", 2, noDetvte);
                                       }
                                   }
                                   // This return leaves the row callback, not the method; the loop
                                   // condition then reads sortir.
                                   return;
                               }
                           }

                           // Reached only when the code resolves to a critmod and libtaille but
                           // this shop has no article. The article is created from critmod (2),
                           // shop (4) and libtaille (3), and the row is re-read.
                           if (read.IsDBNull(1))
                           {
                               ContexteMetier.Logs.Warning("{1} : Le code[{0}] est inexistant dans ce magasin. article est automatiquement créer", FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read));
                               sortir = false;
                               Instructions.Add(new InstArticle(read.GetString(2), read.GetString(4), read.GetString(3)).NewIdReplicateur());
                               return;
                           }

                           // Logs the error without producing any command and ends the loop.
                           if (read.IsDBNull(2))
                           {
                               ContexteMetier.Logs.Error("{0} : Erreur sur le numéro de critmod null (0x1000034). Contacter votre revendeur", InfoJournee(read));
                               sortir = true;
                               return;
                           }

                           // Every command this method builds writes maj = 2, so a line already
                           // handled is skipped and never counted twice.
                           if (read.GetInt32(12) != 2)
                           {
                               sortir = true;
                               // Only the low four bits of the model flag are compared. A value of
                               // 2 enables the stock top-up below.
                               var flags = read.GetInt32(21) & 15;
                               no_critmod = read.GetString(2);
                               Int32 qt_vte = read.GetInt32(13);
                               Decimal prix = read.GetDecimal(14);
                               Decimal pvt = read.GetDecimal(15);
                               Int32 qvt = read.GetInt32(16);
                               Int32 qvt2 = read.GetInt32(17);
                               Int32 qvs = read.GetInt32(18);
                               Decimal pamp = read.GetDecimal(19);

                               string no_article = read.GetString(1);
                               string no_magasin = read.GetString(4);

                               Boolean rabais = false;
                               
                               string majstock = string.Empty;

                               // Example: qt_vte 5 with column 16 at 3 adds ", qlv = qlv + '2'".
                               // qvt is raised to 5, which also stops the negative-stock warning
                               // further down.
                               if (flags == 2 && qt_vte > 0 && qvt < qt_vte)
                               {
                                   if (qt_vte - qvt > 0)
                                   {
                                       majstock = String.Format(", qlv = qlv + '{0}'", qt_vte - qvt);
                                   }
                                   qvt = qt_vte;
                               }

                               // Discount test: pv 10, qty 2, pvt 15 gives 20 > 15, so the sale is
                               // also added to qvs. With pvt 20 or more, only qvt grows.
                               if (Math.Abs(prix * qt_vte) <= Math.Abs(pvt))
                               {
                                   CommandArticle = String.Format(
                                       "UPDATE article SET qvt = qvt + '{0}'{2} WHERE no_article = '{1}'",
                                       qt_vte, no_article, majstock
                                       );
                                   rabais = false;
                               }
                               else
                               {
                                   CommandArticle =
                                       String.Format(
                                           "UPDATE article SET qvt = qvt + '{0}'{2}, qvs = qvs + '{0}' WHERE no_article = '{1}'",
                                           qt_vte, no_article, majstock
                                           );
                                   rabais = true;
                               }
                               // Stamps the article's pamp and maj = 2 on the line and stores the
                               // resolved article and critmod. These two are embedded unquoted.
                               CommandDetVte = String.Format(
                                   "UPDATE detvte SET pamp = '{0}', maj = '{1}', no_article = {3}, no_critmod = {4} WHERE no_detvte = '{2}'",
                                   RepCommon.StringSQL.FormatSQLDecimal(pamp), 2,
                                   noDetvte, no_article, no_critmod
                                   );

                               // A mismatch with the article already stored on the line only adds
                               // a warning. The literal "{0}" is kept in the text so the model
                               // description can be inserted when the warning is logged.
                               if (!read.IsDBNull(22) && no_article != read.GetString(22))
                               {
                                   warningModele.Add(LoadPack.StringFormat("{3} : la vente du modèle ({0} de la taille {1} [{2}]) ne correspond pas à l'article d'origine", "{0}", read.GetString(20).ToUpper(), FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read)));
                               }
                               if (!read.IsDBNull(23) && no_critmod != read.GetString(23))
                               {
                                   warningModele.Add(LoadPack.StringFormat("{3} : la vente du modèle ({0} de la taille {1} [{2}]) ne correspond pas dans le critère d'origine", "{0}", read.GetString(20).ToUpper(), FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read)));
                               }
                               // The stock check uses column 16, or qt_vte if it was raised above.
                               // Example: 1 in stock, 3 sold shows (-2).
                               if (qt_vte > 0)
                               {
                                   if (qvt < qt_vte)
                                   {
                                       warningModele.Add(LoadPack.StringFormat("{4} : Le stock du modèle ({0} de la taille {1} [{3}]) est négatif <b>({2})</b>", "{0}", read.GetString(20).ToUpper(), qvt - qt_vte, FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read)));
                                   }
                               } 
                               else if (qt_vte <= 0)
                               {
                                   // For returns (zero or negative quantity), column 17 is
                                   // compared with the returned amount, and column 18 is also
                                   // checked when the sale counted as discounted.
                                   if (qvt2 < Math.Abs(qt_vte))
                                   {
                                       warningModele.Add(LoadPack.StringFormat("{4} : Les ventes du modèle ({0} de la taille {1} [{3}]) sont négatives <b>({2})</b>", "{0}", read.GetString(20).ToUpper(), qvt2 - qt_vte, FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read)));
                                   }
                                   if (rabais && qvs < Math.Abs(qt_vte))
                                   {
                                       warningModele.Add(LoadPack.StringFormat("{4} : Les ventes au rabais du modèle ({0} de la taille {1} [{3}]) sont négatives <b>({2})</b>", "{0}", read.GetString(20).ToUpper(), qvs - qt_vte, FormatString.FormatageCodeBarre(read.GetString(0)), InfoJournee(read)));
                                   }
                               }
                           }
                       });
                }
                catch (Exception e)
                {
                    // Any failure while reading or queuing is rethrown with code 0x1000033 and the
                    // SQL text.
                    throw new UEG_Exception(e, 0x1000033, sql);
                }
            }
            while (!sortir);

            // no_critmod is set only in the maj != 2 branch, so warnings are logged only for a
            // line counted in this call. One query fetches the model code and the four level
            // labels for all of them.
            if (no_critmod != "" && warningModele.Count > 0)
            {
                try
                {
                    sql = string.Format(
                        @"SELECT m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle FROM critmod AS c LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = c.no_niveau1) LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = c.no_niveau2) LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = c.no_niveau3) LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = c.no_niveau4) WHERE c.no_critmod = {0} ",
                        no_critmod);

                    ContexteMetier.SQLReader(sql, (data) =>
                    {
                        IDataReader read = data.DataReader;
                        foreach (string warn in warningModele)
                        {
                            // Each collected warning is formatted again here. Its "{0}" gets the
                            // bold model code and styled level labels, with empty values dropped
                            // by SansChaineVide.
                            ContexteMetier.Logs.Warning(
                                warn,
                                 FormatString.SansChaineVide(new string[] { "<b>" + FormatString.Style(read.GetString(0).Trim()) + "</b>", FormatString.Style(read.GetString(1)), FormatString.Style(read.GetString(2)), FormatString.Style(read.GetString(3)), FormatString.Style(read.GetString(4)) })
                            );
                        }
                    });
                }
                catch (Exception e)
                {
                    throw new UEG_Exception(e, 0x1000033, sql);
                }
            }

            // Both updates run only after the loop and the warnings, with the article counters
            // written before the sale line.
            if (CommandArticle.Length > 0)
            {
                _Execute(CommandArticle);
            }

            if (CommandDetVte.Length > 0)
            {
                _Execute(CommandDetVte);
            }

            TypeInstruction = RepCommon.TypeInstruction.IU;

            NoReturns.Add(Retour);
        }

        /// <summary>
        /// Builds the "date shop caisse N débit M" prefix from columns 9, 5-8, 10 and 11. It must
        /// be called inside a reader callback while the row is current.
        /// </summary>
        String InfoJournee(IDataReader read)
        {
            return LoadPack.StringFormat(
                "{0:d} {1} caisse {2} débit {3}",
                read.GetDateTime(9),
                RepCommon.ProcedureFormatage.PMagasin(_Operation._Environment.UserParams, null, read.GetInt32(5), read.GetString(6), read.GetString(7), read.GetString(8)),
                read.GetInt32(10),
                RepCommon.ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, read.GetInt64(11)));
        }
    }

    /// <summary>
    /// Attention cette procedure ne met a jour que la table no_referentiel
    /// Utilise pour inserer ou mettre a jour le no_referentiel de table type en considerant le NUR. Pour ne pas avoir
    /// un collision entre 2 terminaux qui lancerait la mise à jour avec la même valeur en même temps
    /// </summary>
    [Serializable]
    public class InsUpdateSurLeNUR : InsUpdateMagic
    {
        public InsUpdateSurLeNUR()
        {
            // The parameterless constructor starts with Erreur false.
            Erreur = false;
        }

        public InsUpdateSurLeNUR(String table, Field[] fields, Int64? Numero)
            : base(table, fields, Numero)
        {

        }

        public InsUpdateSurLeNUR(String table, Field[] fields, String Numero)
            : base(table, fields, Numero)
        {

        }

        public InsUpdateSurLeNUR(String table, Fields fields, String Numero)
            : base(table, fields, Numero)
        {
        }

        public InsUpdateSurLeNUR(String table, Field[] fields, MagicNumber Numero)
            : base(table, fields, Numero)
        {
        }

        public InsUpdateSurLeNUR(String table, Fields fields, MagicNumber Numero)
            : base(table, fields, Numero)
        {
        }

        public InsUpdateSurLeNUR(String table, Field[] fields, MagicField Numero)
            : base(table, fields, Numero)
        {
        }

        public InsUpdateSurLeNUR(String table, Fields fields, MagicField Numero)
            : base(table, fields, Numero)
        {
        }


        protected internal override String _SqlQuery()
        {
            // Returns no query, since all the work is done in _WriteSql.
            return "";
        }

        // Met à jour sur le numéro seulement si son NUR correspond à celui du terminal
        protected internal override void _WriteSql(Operation Operation, Double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn Retour = new NoReturn(this, _Table);
            // The internal number is added as a field before the key change, so the value read
            // back below is the converted number.
            Fields.Add(new Field(ChampInterne(), _Numero));
            _ChangeNumeroKey();

            // Trouve le no_interne ou la chaine numerique
            _Numero = Fields.ValeurChamp(ChampInterne());
            // The low 14 bits of the number hold the NUR. Example: 32773 & 16383 = 5, so only the
            // terminal whose NUR is 5 applies the update.
            var NumeroMod = Convert.ToInt64(_Numero) & 16383L;
            if (NumeroMod == NUR)
            {
                // On a match, a plain InsUpdateMagic with the same fields and DNRAM is queued
                // under a new replication id. Otherwise nothing is written.
                InsUpdateMagic newUpDate = new InsUpdateMagic(_Table, Fields, _Numero);
                newUpDate.DNRAM = DNRAM;
                newUpDate.NewIdReplicateur();
                AddUpdate(newUpDate);
            }

            TypeInstruction = RepCommon.TypeInstruction.IU;

            // The return always carries the number, whether or not the update was forwarded.
            Retour.No_Interne = Convert.ToInt64(_Numero);
            NoReturns.Add(Retour);
        }
    }

    /// <summary>
    /// Instruction qui vérifie si le magasin qui sera créée dépasse la licence
    /// </summary>
    public class MagasinQuarantaine : InstructionQuarantaine
    {
        public MagasinQuarantaine()
            : base()
        {
        }

        /// <summary>
        /// Ties the quarantine instruction to the magasin table and the given shop number.
        /// </summary>
        public MagasinQuarantaine(String Numero, TypeQuarantaine Quarantaine)
            : base("magasin", Numero, Quarantaine)
        {
        }

        protected internal override void _WriteSql(Operation Operation, Double Version, NoReturns NoReturns)
        {
            // The licence check runs only when the shop is being created outside quarantine.
            if (Quarantaine == TypeQuarantaine.no)
            {
                _InitEnvironement(Operation);
                int limit = Operation._Environment.Daemon.Licence.Magasins;

                IDbCommand tCmd = _Operation._SqlConnection.CreateCommand();
                // Counts active shops with a non-zero code, either not quarantined or quarantined
                // and modified within the last day. The shop being written is left out, so writing
                // it again does not count it twice.
                tCmd.CommandText =
                    "SELECT count(*) FROM magasin WHERE code_magasin != 0 and (quarantaine = 0 or (quarantaine = 1 and (t_lastmodif + interval '1 day') >  now())) AND no_magasin != @no_magasin";
                IDbDataParameter pNumero = tCmd.CreateParameter();
                pNumero.ParameterName = "no_magasin";
                pNumero.DbType = DbType.Int64;
                pNumero.Value = Convert.ToInt64(_Numero);
                tCmd.Parameters.Add(pNumero);
                // Example: a licence of 5 with 5 other active shops throws 0x1000016, because this
                // shop would make 6.
                if (Convert.ToInt32(tCmd.ExecuteScalar()) >= limit)
                {
                    throw new UEG_Exception(0x1000016);
                }
            }

            // The base instruction runs after the check in every case that did not throw,
            // including quarantined shops.
            base._WriteSql(Operation, Version, NoReturns);
        }
    }
}
