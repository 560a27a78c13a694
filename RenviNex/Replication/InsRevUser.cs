/*
 * Records revisions of a seller (vendeur) or user profile (profil) in rev_user and logs the change
 * as an NF525 audit entry. _WriteSql takes the seller path when no_vendeur is present and the
 * profile path otherwise. It reads the current data and the revision the row already points to,
 * then queues through CreateRev an insert into rev_user and a conditional update of the source
 * row. It writes those children after marking itself bdd.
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
    /// rev_user
    /// </summary>
    public class InsRevUser : InstructionIU, IInstructionCascade {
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
        public InsRevUser() : base() {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Numero"></param>
        public InsRevUser(Field Numero) : base("rev_user", Numero) {
        }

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
            if(TypeInstruction == TypeInstruction.aucun) {
                GetUpdateMagicField(Operation);
                Field champ = _Fields.ReturnObjectIfExists("no_vendeur");
                if(champ != null) {
                    // Both queries return key, code, last name, first name and a type constant (0
                    // for sellers, 1 for profiles), in the order CalculRev reads by position.
                    // query1 reads current data and query2 the revision the seller points to.
                    string query1 = "SELECT v.no_vendeur, v.code_vendeur, v.nom, v.prenom, 0 FROM vendeur AS v WHERE ";
                    string query2 = "SELECT v.no_profil, v.code_user, v.nom, v.prenom, 0 FROM vendeur AS v1 LEFT JOIN rev_user as v USING(no_rev_user) WHERE ";

                    ContexteMetier ContexteMetier1 = GetContexteMetier(Operation);
                    if(champ != null) {
                        long no_vendeur = Convert.ToInt64(champ.Value);
                        query1 += string.Format("v.no_vendeur = {0}", no_vendeur);
                        query2 += string.Format("v1.no_vendeur = {0}", no_vendeur);
                    }
                    else
                    {
                        throw new FENBEZO_Exception(16777373, Table, "Impossible le numero du vendeur");
                    }

                    string donnees = "";
                    // The previous revision is read only for its audit string and its Fields are
                    // discarded; donnees stays empty when query2 returns no row.
                    CalculRev(ContexteMetier1, query2, ref donnees);
                    string md5audit = "";
                    var listrev = CalculRev(ContexteMetier1, query1, ref md5audit);
                    CreateRev(ContexteMetier1, listrev, "vendeur");
                    ContexteMetier1.Logs.NF525.Audit270_ModificationParametre("vendeur", donnees, md5audit);
                }
                else {
                    // Profile path: no_profil is both key and code, utilisateur fills the name and
                    // the first name is empty; without no_profil an exception is thrown.
                    champ = _Fields.ReturnObjectIfExists("no_profil");
                    string query1 = "SELECT v.no_profil, v.no_profil, v.utilisateur, '', 1 FROM profil AS v WHERE ";
                    string query2 = "SELECT v.no_profil, v.code_user, v.nom, v.prenom, 1 FROM profil AS v1 LEFT JOIN rev_user as v USING(no_rev_user) WHERE ";

                    ContexteMetier ContexteMetier1 = GetContexteMetier(Operation);
                    if(champ != null) {
                        long no_profil = Convert.ToInt64(champ.Value);
                        query1 += string.Format("v.no_profil = {0}", no_profil);
                        query2 += string.Format("v1.no_profil = {0}", no_profil);
                    }
                    else
                    {
                        throw new FENBEZO_Exception(16777373, Table, "Impossible le numero du vendeur");
                    }

                    string donnees = "";
                    CalculRev(ContexteMetier1, query2, ref donnees);
                    string md5audit = "";
                    CreateRev(ContexteMetier1, CalculRev(ContexteMetier1, query1, ref md5audit), "profil");
                    ContexteMetier1.Logs.NF525.Audit270_ModificationParametre("profil", donnees, md5audit);
                }
            }
            else {
                // On replicateur toujours à l'envers pour eviter le probleme de redate en decalant le numeros des cles
                this._ChangeNumeroKey();
            }

            // On a TLR daemon, only instructions that arrived already marked bdd reach this, since
            // a freshly computed one is still aucun here; they queue another InsRevUser on their
            // first field.
            if(_Operation._Environment.Daemon.IsTLR && TypeInstruction == TypeInstruction.bdd) {
                InsRevUser irevu = new InsRevUser(this._Fields[0]);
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
        /// Per row, builds a Fields set whose first field keeps column 0's name (no_vendeur or
        /// no_profil, looked up by CreateRev as no_&lt;table&gt;). It also builds an audit string
        /// of code, nom, prenom and type, each followed by a tab, and stores that string's MD5 as
        /// md5. Only the last row's audit string reaches donnees, and it is empty when the query
        /// returns no row.
        /// </summary>
        private List<Fields> CalculRev(ContexteMetier ContexteMetier, string query, ref string donnees) {
            List<Fields> listrev = new List<Fields>();
            // A local is needed because C# does not allow a ref parameter inside the lambda; it is
            // copied to donnees after the read.
            string md5audit = "";
            ContexteMetier.SQLReader(query, delegate (SQLReaderResult data) {
                var flds = new Fields();
                StringBuilder champ = new StringBuilder();
                int i = 0;
                flds.Add(new Field(data.DataReader.GetName(0), data.DataReader.GetInt64(i++)));
                flds.Add(new Field("code_user", data.DataReader.GetInt64(i++)));

                champ.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("nom", data.DataReader.GetString(i++)));
                champ.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("prenom", data.DataReader.GetString(i++)));
                champ.Append(data.DataReader.GetString(i - 1) + "\t");
                flds.Add(new Field("type_user", data.DataReader.GetString(i++)));
                champ.Append(data.DataReader.GetString(i - 1) + "\t");

                // Local time at read; CreateRev's update condition compares against this same
                // value.
                string date_modif = StringSQL.FormatSQLDateTime(DateTime.Now);
                flds.Add(new Field("date_modif", date_modif));
                md5audit = champ.ToString();
                flds.Add(new Field("md5", Crypte.BaseMd5(md5audit)));
                listrev.Add(flds);
            });
            donnees = md5audit;
            return listrev;
        }

        /// <summary>
        /// Queues the rev_user insert, then an update of the source table that shares the same
        /// no_rev_user Reference. The literal {0} stays in the condition, and the update applies
        /// only when no rev_user row linked to the source row has a later date_modif.
        /// </summary>
        private void CreateRev(ContexteMetier ContexteMetier, List<Fields> listrev, string table)
        {
            foreach(var flds in listrev) {
                var md5 = flds.ReturnObject("md5").Value;
                var val = flds.ReturnObject("no_" + table).Value;
                MagicField Reference = new MagicField("no_rev_user");
                flds.Add(Reference);
                this._InsRev.Add(new InstructionInsert("rev_user", flds.ToArray()).NewIdReplicateur());

                InsUpdateConditionMagic instUpdate = new InsUpdateConditionMagic(table, new Field[] { Reference }, string.Format("no_{0} = {1}  and (SELECT count(*) FROM rev_user as r WHERE r.no_rev_user = {0}.no_rev_user and date_modif > '{2}') = 0", table, "{0}", flds.ReturnObject("date_modif").Value), new Field[] { new Field("no_" + table, val) });
                // The update is queued with its cascade flag off.
                instUpdate.MAJUpdate = false;
                instUpdate.NewIdReplicateur();
                this._InsRev.Add(instUpdate);
            }
        }

        public void StopCascade() {
            this.MAJUpdate = false;
        }

        public bool DoCascade() {
            return this.MAJUpdate;
        }

        /// <summary>
        /// Marks the instruction bdd, so a later _WriteSql takes the renumbering path.
        /// </summary>
        public void SetReplicateurInstruction() {
            this.TypeInstruction = TypeInstruction.bdd; //ON REMET LA VALEUR AU REQUETE SQL
        }

        public Instruction GetInstruction() {
            return this;
        }
    }
}
