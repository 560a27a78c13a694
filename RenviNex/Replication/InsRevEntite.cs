/*
 * Records revisions of shop (magasin) and company (societe) identity data in rev_entite and logs
 * each change as an NF525 audit entry. _WriteSql builds paired queries: one reads current data and
 * one reads the revision a row already points to. CalculRev turns each result row into a Fields
 * set plus a tab-separated audit string with its MD5. CreateRev then queues, per current row, an
 * insert into rev_entite and a conditional update pointing the source row at it. A company change
 * also revises every shop of that company, and the IInstructionCascade members expose MAJUpdate.
 */
namespace RenviNex.Replication {
    using logger;
    using RepCommon;
    using RepGestionSQL;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// rev_entite
    /// </summary>
    public class InsRevEntite : InstructionIU, IInstructionCascade {
        /// <summary>
        /// Inspect
        /// </summary>
        [XmlArray("InsRev")]
        [XmlArrayItem("InpRev")]
        public Instructions InsRev {
            get { return _InsRev; }
        }
        /// <summary>
        /// Read by DoCascade and cleared by StopCascade; starts true.
        /// </summary>
        public bool MAJUpdate = true;

        protected Instructions _InsRev = new Instructions();

        /// <summary>
        /// Constructor
        /// </summary>
        public InsRevEntite() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Numero"></param>
        public InsRevEntite(Field Numero) : base("rev_entite", Numero) { }

        /// <summary>
        /// _SqlQuery
        /// </summary>
        /// <returns></returns>
        protected internal override string _SqlQuery() {
            // Always throws; the SQL comes from the children queued in _InsRev.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// _WriteSql
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="Version"></param>
        /// <param name="NoReturns"></param>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns) {
            this._InitEnvironement(Operation);
            ContexteMetier ContexteMetier = GetContexteMetier(Operation);
            NoReturn NoReturn = new NoReturn(this, Table);
            // Revision data is gathered only while TypeInstruction is aucun; otherwise only the
            // key renumbering below runs before the children are written.
            if(TypeInstruction == TypeInstruction.aucun) {
                GetUpdateMagicField(Operation);

                // Each query must return 29 columns in the order CalculRev reads them by position:
                // key, no_pays, eleven text columns, country and province, two names, no_societe,
                // then eleven optional columns ending with rm. query1 reads current shop data and
                // takes the company's siret when the shop's is empty or NULL.
                string query1 = "SELECT m.no_magasin, p.no_pays, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, COALESCE(NULLIF(m.siret, ''), s.siret), s.tva_intra, s.code_naf, m.tel1, m.fax, m.mail1, p.pays, p.province, m.nom, s.nom, s.no_societe, m.code_magasin, mo.symbole, m.codefederal, m.codeprovinciale, s.codefsoc, s.date_exercice, s.formejuridique, s.capitalsocial, s.rcs, s.villedugreffe, s.rm\r\n                    FROM magasin AS m " +
                                " LEFT JOIN monnaies as mo USING(no_monnaies) LEFT JOIN pays as p USING(no_pays) LEFT JOIN societe as s USING(no_societe) WHERE ";
                // query2 reads the revision each shop currently points to; its results feed only
                // the audit's old values.
                string query2 = "SELECT m.no_magasin, m.no_pays, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.siret, m.tva_intra, m.code_naf, m.tel1, m.fax, m.mail1, m.pays, '', m.nom, m.nom, s.no_societe, m.code_entite, m.symbole, m.codefederal, m.codeprovinciale, m.codefsoc, m.date_exercice, m.formejuridique, m.capitalsocial, m.rcs, m.villedugreffe, m.rm     " +
                                "\r\n                    FROM rev_entite AS m LEFT JOIN pays as p USING(no_pays) LEFT JOIN magasin as s USING(no_rev_entite) WHERE ";


                // query3 reads current company data with the shop-only columns empty or NULL. Its
                // currency symbol is the maximum over the company's shops, or 'NC' when there is
                // none.
                string query3 = "SELECT s.no_societe, p.no_pays, s.adresse1, s.adresse2, s.adresse3, s.code_postal, s.ville, s.siret, s.tva_intra, s.code_naf, s.tel1, s.fax, s.mail1, p.pays, p.province, '', s.nom, null, null, COALESCE((SELECT max(mo.symbole) FROM monnaies as mo LEFT JOIN magasin as m USING(no_monnaies) WHERE  m.no_societe = s.no_societe LIMIT 1), 'NC'), '', '', s.codefsoc, s.date_exercice , s.formejuridique, s.capitalsocial, s.rcs, s.villedugreffe, s.rm " +
                    "\r\n                    FROM societe as s LEFT JOIN pays as p USING(no_pays) WHERE ";
                // query4 reads the revision the company currently points to, for the audit's old
                // value.
                string query4 = "SELECT m.no_magasin, m.no_pays, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.siret, m.tva_intra, m.code_naf, m.tel1, m.fax, m.mail1, m.pays, '', m.nom, m.nom, s.no_societe, m.code_entite, m.symbole, m.codefederal, m.codeprovinciale, m.codefsoc, m.date_exercice, m.formejuridique, m.capitalsocial, m.rcs, m.villedugreffe, m.rm      " +
                    "\r\n                    FROM rev_entite AS m LEFT JOIN pays as p USING(no_pays) LEFT JOIN societe as s USING(no_rev_entite) WHERE ";


                // When no_magasin is present, a single shop is revised; without it the instruction
                // is treated as a company revision and no_societe is required.
                Field champ = _Fields.ReturnObjectIfExists("no_magasin");
                ContexteMetier ContexteMetier1 = GetContexteMetier(Operation);
                List<string> listvaluemd5_1 = new List<string>();
                List<string> listvaluemd5_2 = new List<string>();
                if(champ == null) {
                    // c'est une societe
                    champ = _Fields.ReturnObjectIfExists("no_societe");
                    if(champ == null) {
                        throw new FENBEZO_Exception(16777373, Table, "Impossible de trouver le no_societe");
                    }
                    else {
                        long no_societe = Convert.ToInt64(champ.Value);
                        // Company path: all four queries are filtered by the company, so the shop
                        // queries below cover every shop of that company.
                        query1 += string.Format("s.no_societe = {0} ORDER BY m.no_magasin", no_societe);
                        query3 += string.Format("s.no_societe = {0}", no_societe);
                        query2 += string.Format("s.no_societe = {0} ORDER BY s.no_magasin", no_societe);
                        query4 += string.Format("s.no_societe = {0}", no_societe);
                        CalculRev(ContexteMetier1, query4, listvaluemd5_1);
                        // Padding with an empty string gives the audit an old value when the
                        // company has no previous revision.
                        if(listvaluemd5_1.Count == 0) {
                            listvaluemd5_1.Add("");
                        }

                        var listrev = CalculRev(ContexteMetier1, query3, listvaluemd5_2);
                        CreateRev(ContexteMetier1, listrev, "societe");

                        // Only the first old and new entries are logged for the company.
                        ContexteMetier1.Logs.NF525.Audit410_ChangementAffectantMandataire("societe", StringAudit.FormatAuditNF(listvaluemd5_1[0]), StringAudit.FormatAuditNF(listvaluemd5_2[0]));
                    }
                }
                else {
                    long no_magasin = Convert.ToInt64(champ.Value);
                    query1 += string.Format("m.no_magasin = {0} ORDER BY m.no_magasin", no_magasin);
                    query2 += string.Format("s.no_magasin = {0} ORDER BY s.no_magasin", no_magasin);
                }

                // The lists are reused for the shop pass, so the company results are cleared
                // first.
                listvaluemd5_1.Clear();
                listvaluemd5_2.Clear();
                CalculRev(ContexteMetier1, query2, listvaluemd5_1);
                if(listvaluemd5_1.Count == 0) {
                    listvaluemd5_1.Add("");
                }
                var listrev1 = CalculRev(ContexteMetier1, query1, listvaluemd5_2);
                CreateRev(ContexteMetier1, listrev1, "magasin");

                // Old and new entries are paired by position, both ordered by shop number; new
                // entries with no partner are not logged. Example: three shops and no earlier
                // revisions give old = [""] and three new entries, so one audit line is written,
                // pairing the empty value with the first shop.
                for(int i = 0; i < listvaluemd5_1.Count; i++) {
                    if(listvaluemd5_2.Count > i) {
                        ContexteMetier1.Logs.NF525.Audit410_ChangementAffectantMandataire("magasin", StringAudit.FormatAuditNF(listvaluemd5_1[i]), StringAudit.FormatAuditNF(listvaluemd5_2[i]));
                    }
                }
            }
            else {
                // On replicateur toujours à l'envers pour eviter le probleme de redate en decalant le numeros des cles
                this._ChangeNumeroKey();
            }

            // Reached with bdd only when the instruction arrived already marked, since a freshly
            // computed one is still aucun until the next line. On a TLR daemon it then queues
            // another InsRevEntite on its first field through AddUpdate.
            if(_Operation._Environment.Daemon.IsTLR && TypeInstruction == TypeInstruction.bdd) {
                InsRevEntite irevu = new InsRevEntite(this._Fields[0]);
                irevu.NewIdReplicateur();
                this.AddUpdate(irevu);
            }

            // Marked before the children run, so a repeated call skips the data gathering.
            TypeInstruction = TypeInstruction.bdd;
            // On sous traite les _InpRev !!!
            if(_InsRev.Count != 0) {
                foreach(object Ins in this._InsRev) {
                    ((Instruction)Ins)._WriteSql(Operation, Version, NoReturns);
                }
            }


            NoReturns.Add(NoReturn);
        }

        /// <summary>
        /// Runs query and, per row, fills a Fields set and appends that row's audit string to
        /// donnee, in the same order. Column 0 keeps its own name (no_magasin or no_societe), which
        /// CreateRev later looks up as no_&lt;table&gt;. The audit string holds no_pays, the text
        /// columns, the trimmed country-province pair, both names and each non-NULL optional column
        /// except no_societe, each followed by a tab. NULL columns are skipped, not left blank.
        /// </summary>
        private List<Fields> CalculRev(ContexteMetier ContexteMetier, string query, List<string> donnee) {
            List<Fields> listrev = new List<Fields>();
            ContexteMetier.SQLReader(query, delegate (SQLReaderResult data) {
                var flds = new Fields();
                StringBuilder md5final = new StringBuilder();
                int i = 0;
                flds.Add(new Field(data.DataReader.GetName(0), data.DataReader.GetInt64(i++)));
                flds.Add(new Field("no_pays", data.DataReader.GetInt64(i++)));

                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("adresse1", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("adresse2", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("adresse3", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("code_postal", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("ville", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("siret", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("tva_intra", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("code_naf", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("tel1", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("fax", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("mail1", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                // Country and province are joined by a space and trimmed, so an empty province
                // leaves just the country.
                flds.Add(new Field("pays", (data.DataReader.GetString(i++) + " " + data.DataReader.GetString(i++)).Trim()));
                md5final.Append((data.DataReader.GetString(i - 2) + " " + data.DataReader.GetString(i - 1)).Trim() + "\t");
                flds.Add(new Field("nom", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("raisonsociale", data.DataReader.GetString(i++)));
                md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("no_societe", data.DataReader.GetString(i - 1)));
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("code_entite", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("symbole", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("codefederal", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("codeprovinciale", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("codefsoc", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("date_exercice", StringSQL.FormatSQLDate(data.DataReader.GetDateTime(i - 1))));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("formejuridique", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("capitalsocial", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("rcs", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("villedugreffe", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }
                if(!data.DataReader.IsDBNull(i++)) {
                    flds.Add(new Field("rm", data.DataReader.GetString(i - 1)));
                    md5final.Append(data.DataReader.GetString(i - 1) + "\t");
                }

                // Local time at read; CreateRev's update condition compares against this same
                // value.
                string date_modif = StringSQL.FormatSQLDateTime(DateTime.Now);
                flds.Add(new Field("date_modif", date_modif));
                string md5audit = md5final.ToString();
                // The stored md5 is the MD5 of the same string that is appended to donnee.
                flds.Add(new Field("md5", Crypte.BaseMd5(md5audit)));
                listrev.Add(flds);
                donnee.Add(md5audit);
            });
            return listrev;
        }

        /// <summary>
        /// For each revision row, queues the rev_entite insert and then an update of the source
        /// table; one Reference instance goes into both, so they share the no_rev_entite field.
        /// With table magasin the condition reads "no_magasin = {0}  and (SELECT count(*) FROM
        /// rev_entite as r WHERE r.no_rev_entite = magasin.no_rev_entite and date_modif &gt;
        /// '&lt;date&gt;') = 0". The literal {0} survives because "{0}" is passed as argument 1,
        /// and the update applies only if the row's current revision is not newer.
        /// </summary>
        private void CreateRev(ContexteMetier ContexteMetier, List<Fields> listrev, string table)
        {
            foreach(var flds in listrev) {
                var md5 = flds.ReturnObject("md5").Value;
                var val = flds.ReturnObject("no_" + table).Value;
                MagicField Reference = new MagicField("no_rev_entite");
                flds.Add(Reference);
                this._InsRev.Add(new InstructionInsert("rev_entite", flds.ToArray()).NewIdReplicateur());

                InsUpdateConditionMagic instUpdate = new InsUpdateConditionMagic(table, new Field[] { Reference }, string.Format("no_{0} = {1}  and (SELECT count(*) FROM rev_entite as r WHERE r.no_rev_entite = {0}.no_rev_entite and date_modif > '{2}') = 0", table, "{0}", flds.ReturnObject("date_modif").Value), new Field[] { new Field("no_" + table, val) });
                // The update is queued with its cascade flag off.
                instUpdate.MAJUpdate = false;
                instUpdate.NewIdReplicateur();
                this._InsRev.Add(instUpdate);
            }
        }

        /// <summary>
        /// Clears MAJUpdate, so DoCascade returns false afterwards.
        /// </summary>
        public void StopCascade() {
            this.MAJUpdate = false;
        }

        public bool DoCascade() {
            return this.MAJUpdate;
        }

        /// <summary>
        /// Marks the instruction bdd, which makes a later _WriteSql skip data gathering and take
        /// the renumbering path.
        /// </summary>
        public void SetReplicateurInstruction() {
            this.TypeInstruction = TypeInstruction.bdd; //ON REMET LA VALEUR AU REQUETE SQL
        }

        public Instruction GetInstruction() {
            return this;
        }
    }
}
