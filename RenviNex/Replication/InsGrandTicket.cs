/*
 * Builds the grandticket record for one sale line. The record holds per-tax amounts and a signed
 * total taken from detvte, plus running totals carried over from an earlier grandticket row. It
 * then queues an insert-or-update and a signing instruction in _InsRev. _WriteSql computes only
 * while TypeInstruction is aucun, then writes each child in order and marks itself bdd, so a later
 * call only replays the children.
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
    /// GrandTicket
    /// </summary>
    public class InsGrandTicket : InstructionIU {
        /// <summary>
        /// Inspect
        /// </summary>
        [XmlArray("InsRev")]
        [XmlArrayItem("InpRev")]
        public Instructions InsRev {
            get { return _InsRev; }
        }
        protected Instructions _InsRev = new Instructions();

        /// <summary>
        /// Constructor
        /// </summary>
        public InsGrandTicket() : base() {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Numero"></param>
        public InsGrandTicket(MagicField Numero) : base("grandticket", Numero) {
        }

        /// <summary>
        /// _SqlQuery
        /// </summary>
        /// <returns></returns>
        protected internal override string _SqlQuery() {
            // Always throws; this instruction's SQL comes from the children that _WriteSql queues.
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
                decimal newgt;
                decimal newgtmaxp, newgtmaxr;
                decimal gtp, gtr;
                GetUpdateMagicField(Operation);
                long no_ligvte = Convert.ToInt64(_Fields.ReturnObject("no_ligvte").Value);

                List<Field> champs = new List<Field>();
                newgt = 0;
                newgtmaxp = 0;
                newgtmaxr = 0;
                var montantpartva = new StringBuilder();
                // One row per tax rate: column 1 is the signed pvtttc sum and column 2 the sum of
                // absolute values. Example with rows (100, 100) and (-20, 30): newgt = newgtmaxr =
                // 80 and newgtmaxp = 130. With no detail rows all three stay 0 and the string
                // stays empty.
                ContexteMetier.SQLReader($"SELECT tv.taxe1, sum(tv.pvtttc), sum(abs(tv.pvtttc)) FROM detvte as tv LEFT JOIN ligvte as l USING(no_ligvte) WHERE tv.no_ligvte = {no_ligvte} GROUP BY tv.taxe1 ORDER BY tv.taxe1", data => {
                    montantpartva.AppendFormat("{0}:{1}|", Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(0)), Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(1)));
                    newgt += data.DataReader.GetDecimal(1); // partiel signé
                    newgtmaxp += Math.Abs(data.DataReader.GetDecimal(2)); // partiel signé en valeur absolue
                    newgtmaxr += data.DataReader.GetDecimal(1); // partiel signé
                });

                // Drops the final '|', so entries are separated by '|' with none at the end.
                champs.Add(new Field("montantpartaux", montantpartva.ToString().TrimEnd('|')));
                champs.Add(new Field("gt", newgt));
                champs.Add(new Field("heurecloture", StringSQL.FormatSQLDateTime(DateTime.UtcNow)));

                gtp = 0;
                gtr = 0;
                int version = 0;
                // Looks up the grandticket row whose no_ligvte is 16384 below the current one;
                // with no match, gtp, gtr and version all stay 0.
                ContexteMetier.SQLReader($"SELECT gtp, gtr, version FROM grandticket WHERE no_ligvte = {no_ligvte - 16384}", data => {
                    gtp = data.DataReader.GetDecimal(0);
                    gtr = data.DataReader.GetDecimal(1);
                    version = data.DataReader.GetInt32(2);
                });

                // A version 6 row moves to version 8 only when the count below is exactly 1. In
                // that case both running totals are reset to 0 and an NF525 audit entry records
                // the old gtp.
                if(version == 6) {
                    if((long)ContexteMetier.SQLReader($"SELECT count(*) FROM ligvte LEFT JOIN entvte USING(no_entvte) WHERE datecreate = (SELECT datecreate FROM ligvte LEFT JOIN entvte USING(no_entvte) WHERE no_ligvte = {no_ligvte}) and no_entvte & 16383 = {ContexteMetier.NUR}") == 1) {
                        version = 8;
                        ContexteMetier.Logs.NF525.Audit270_ModificationParametre("Reset du compteur 'Cumul grand total perpétuel en valeur absolue' des archives 'Grand total ticket' suite au passage en version 8 sur le NUR " + ContexteMetier.NUR, "L'ancienne valeur était de  " + gtp.ToString(), "0");
                        gtp = 0;
                        gtr = 0;
                    }
                }
                else if(version == 0) {
                    // No earlier row, or one at version 0, starts at version 8 with zero totals;
                    // any other version is kept as read.
                    version = 8;
                }

                // Example: gtp 500 + 130 = 630 and gtr 500 + 80 = 580; both pass through
                // InsArchive.MaxGTP before being stored.
                gtp = gtp + newgtmaxp;
                gtr = gtr + newgtmaxr;
                champs.Add(new Field("gtp", InsArchive.MaxGTP(gtp)));
                champs.Add(new Field("gtr", InsArchive.MaxGTP(gtr)));
                champs.Add(new Field("version", version));

                champs.Add(new Field("no_ligvte", no_ligvte));
                InstInsertToUpdateMagic instint = new InstInsertToUpdateMagic("grandticket", champs.ToArray());
                instint.NewIdReplicateur();
                this._InsRev.Add(instint);

                // Queued after the grandticket write, so the loop below writes the signing of the
                // same no_ligvte second.
                this._InsRev.Add(new InsSignerVente("grandticket", new MagicField("no_ligvte", no_ligvte.ToString(), MagicNumber.CreateMagic())).NewIdReplicateur());
            }

            if(_InsRev.Count != 0) {
                foreach(object Ins in this._InsRev) {
                    ((Instruction)Ins)._WriteSql(Operation, Version, NoReturns);
                }
            }

            // Set after the children run, so a repeated call skips the computation; this NoReturn
            // is appended after those the children added.
            TypeInstruction = TypeInstruction.bdd;
            NoReturns.Add(NoReturn);

        }
    }
}
