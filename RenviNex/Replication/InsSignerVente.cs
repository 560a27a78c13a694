/*
 * Computes and stores the archive signature of one row in a sales, invoice, duplicate or
 * grand-total table, keyed by a value held in the instruction's fields. On the SQL pass, _WriteSql
 * builds the signature with the matching RenviNex.Signature method, writes it to the row and
 * records it in the fields. It then switches the instruction type, so a later pass only writes
 * that recorded value back through the table's key column. A table outside the seven names in the
 * switch gets no UPDATE on the SQL pass.
 */
using RepCommon;
using RepGestionSQL;
using System;

namespace RenviNex.Replication
{
    public class InsSignerVente : InstructionIU
    {
        public InsSignerVente() { }
        public InsSignerVente(string Table, MagicField Numero) : base(Table, Numero) { }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// The signature comes either from a fresh computation (SQL pass) or from the 'signature'
        /// field (replay pass). Ret is added to NoReturns only at the end, so an exception in
        /// either branch leaves NoReturns unchanged.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            ContexteMetier Ctx = GetContexteMetier(Operation);
            NoReturn Ret = new NoReturn(this, Table);

            if (TypeInstruction == TypeInstruction.Sql)
            {
                // Everything in the SQL pass runs inside the disposable log scope named
                // Archivages, including the field additions at the end of the block.
                using (Ctx.UseLog("Archivages", true, true, false, false))
                {

                    GetUpdateMagicField(Operation, false);
                    
                    // Date holds the raw key text read from the fields for every table. DDate is
                    // only rebuilt for the grand-total tables, whose key begins with a date.
                    string Date = "";
                    DateTime DDate = DateTime.Now;
                    string Signature = "";
                    string fac = "";

                    switch (Table)
                    {
                        // The key text is converted to Int64 for the signature call but goes into
                        // the UPDATE as the text read from the fields.
                        case "ligvte":
                            {
                                Date = _Fields.ReturnObject("no_ligvte").Value;
                                Signature = RenviNex.Signature.GetChaineVente(Ctx, Convert.ToInt64(Date));
                                _Execute($"UPDATE ligvte SET signature = '{Signature}' WHERE no_ligvte = {Date}");
                                break;
                            }
                        case "duplicata":
                            {
                                string numDuplicata = _Fields.ReturnObject("no_duplicata").Value;
                                Signature = RenviNex.Signature.GetChaineDuplicata(Ctx, Convert.ToInt64(numDuplicata));
                                _Execute($"UPDATE duplicata SET signature = '{Signature}' WHERE no_duplicata = {numDuplicata}");
                                break;
                            }
                        // grandticket uses the same no_ligvte key as ligvte.
                        case "grandticket":
                            {
                                Date = _Fields.ReturnObject("no_ligvte").Value;
                                Signature = RenviNex.Signature.GetChaineGrandTicket(Ctx, Convert.ToInt64(Date));
                                _Execute($"UPDATE grandticket SET signature = '{Signature}' WHERE no_ligvte = {Date}");
                                break;
                            }
                        case "grandtotal":
                            {
                                // code_grandtotal begins with yyyyMMdd: characters 0-3 give the
                                // year, 4-5 the month and 6-7 the day. Anything after them is not
                                // read here.
                                Date = _Fields.ReturnObject("code_grandtotal").Value;
                                DDate = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(4, 2)), Convert.ToInt32(Date.Substring(6, 2)));
                                // Two signatures are built for the same day and Ctx.NUR, one with
                                // an empty suffix and one with "_fac". The second is written to
                                // signature_fac and also kept in the fields.
                                Signature = RenviNex.Signature.GetChaineGrandTotalJournalier(Ctx, DDate, Ctx.NUR, "");
                                fac = RenviNex.Signature.GetChaineGrandTotalJournalier(Ctx, DDate, Ctx.NUR, "_fac");
                                _Fields.Add(new Field("signature_fac", fac));
                                // The WHERE key is rebuilt from the parsed date plus Ctx.NUR
                                // rather than reused from the read text. It matches only a stored
                                // code that is exactly yyyyMMdd followed by NUR.
                                _Execute($"UPDATE grandtotal SET signature = '{Signature}', signature_fac = '{fac}' WHERE code_grandtotal = {DDate.ToString("yyyyMMdd")}{Ctx.NUR}");
                                break;
                            }
                        case "facture":
                            {
                                string numFacure = _Fields.ReturnObject("no_facture").Value;
                                Signature = RenviNex.Signature.GetChaineFacture(Ctx, Convert.ToInt64(numFacure));
                                _Execute($"UPDATE facture SET signature = '{Signature}' WHERE no_facture = {numFacure}");
                                break;
                            }
                        case "grandtotalperiode":
                            {
                                Date = _Fields.ReturnObject("code_grandtotalperiode").Value;
                                // Period codes carry only a year and a month, so the day is fixed
                                // to 1. The key is rebuilt from yyyyMM plus Ctx.NUR.
                                DDate = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(4, 2)), 1);
                                Signature = RenviNex.Signature.GetChaineGrandTotalPeriode(Ctx, DDate, Ctx.NUR, "");

                                fac = RenviNex.Signature.GetChaineGrandTotalPeriode(Ctx, DDate, Ctx.NUR, "_fac");
                                _Fields.Add(new Field("signature_fac", fac));

                                _Execute($"UPDATE grandtotalperiode SET signature = '{Signature}', signature_fac = '{fac}' WHERE code_grandtotalperiode = {DDate.ToString("yyyyMM")}{Ctx.NUR}");
                                break;
                            }
                        case "grandtotalperiodeexercice":
                            {
                                Date = _Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                                // Uses the same yyyyMM parsing and key rebuild as
                                // grandtotalperiode, with the GetChaineGrandTotalPeriodeExercice
                                // variant.
                                DDate = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(4, 2)), 1);
                                Signature = RenviNex.Signature.GetChaineGrandTotalPeriodeExercice(Ctx, DDate, Ctx.NUR, "");

                                fac = RenviNex.Signature.GetChaineGrandTotalPeriodeExercice(Ctx, DDate, Ctx.NUR, "_fac");
                                _Fields.Add(new Field("signature_fac", fac));

                                _Execute($"UPDATE grandtotalperiodeexercice SET signature = '{Signature}', signature_fac = '{fac}' WHERE code_grandtotalperiodeexercice = {DDate.ToString("yyyyMM")}{Ctx.NUR}");
                                break;
                            }
                    }


                    // These are added after the switch, so an unmatched table records an empty
                    // signature. signature_dv is added empty on every SQL pass.
                    _Fields.Add(new Field("signature", Signature));
                    _Fields.Add(new Field("signature_dv", ""));
                }

            }
            else //InstructionVbCs
            {
                // Replay pass: nothing is recomputed. Only the key column and key value are chosen
                // here, and the stored 'signature' field is written back.
                string Cle = "";
                string Numero = "";
                switch (Table)
                {
                    case "ligvte":
                        {
                            Cle = "no_ligvte";
                            Numero = _Fields.ReturnObject("no_ligvte").Value;
                            break;
                        }
                    case "duplicata":
                        {
                            Cle = "no_duplicata";
                            Numero = _Fields.ReturnObject("no_duplicata").Value;
                            break;
                        }
                    case "grandticket":
                        {
                            Cle = "no_ligvte";
                            Numero = _Fields.ReturnObject("no_ligvte").Value;
                            break;
                        }
                    case "grandtotal":
                        {
                            Cle = "code_grandtotal";
                            Numero = _Fields.ReturnObject("code_grandtotal").Value;
                            break;
                        }
                    case "facture":
                        {
                            Cle = "no_facture";
                            Numero = _Fields.ReturnObject("no_facture").Value;
                            break;
                        }
                    case "grandtotalperiode":
                        {
                            Cle = "code_grandtotalperiode";
                            Numero = _Fields.ReturnObject("code_grandtotalperiode").Value;
                            break;
                        }
                    case "grandtotalperiodeexercice":
                        {
                            Cle = "code_grandtotalperiodeexercice";
                            Numero = _Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                            break;
                        }
                }
                _Execute($"UPDATE {Table} SET signature = '{_Fields.ReturnObject("signature").Value}' WHERE {Cle} = {Numero}");
            }


            // This is set after either branch, so calling _WriteSql again on this object takes the
            // replay branch and reuses the stored signature.
            TypeInstruction = TypeInstruction.InstructionVbCs;//en toute logique les instructions d'archivages doivent être rejouées coté client

            NoReturns.Add(Ret);
        }
    }
}
