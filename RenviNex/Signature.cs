/*
 * Builds the comma-separated text that gets signed for each kind of record: sales line, duplicate,
 * invoice, daily, monthly and exercise grand totals, and grand ticket. Each builder reads the
 * record's fields with SQL and formats amounts, times and numbers through the FormatNF525 helpers.
 * Every builder then chains the record to its predecessor by reading that row's stored signature,
 * a tab-separated triple. It appends "O," plus the triple's third field, or appends "N," and
 * writes an integrity audit entry when that field is missing or empty. The GetChaine methods
 * without "ASigner" pass in a list that collects the chain flag and previous signature, sign the
 * text with logger.Crypte.Signer, and return flag, previous signature and new signature joined by
 * tabs, which is the same three-field shape the next record's lookup splits. The shorter ASigner
 * overloads pass a null list and return only the unsigned text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace RenviNex
{
	/// <summary>
	/// Every member is static and no fields are shared; the only common resource is the database
	/// reached through the ContexteMetier passed in.
	/// </summary>
	public class Signature
	{
		#region Dans un ticket de vente e-submit
		/// <summary>
		/// Returns the text to sign for sales line No_LigVte without collecting chain data; the
		/// three-argument call binds to the private overload below, which still logs a chain break.
		/// </summary>
		public static string GetChaineVenteASigner(ContexteMetier contextemetier, long No_LigVte)
		{
			return Signature.GetChaineVenteASigner(contextemetier, No_LigVte, null);
		}

		/// <summary>
		/// Maps the stored debit type to the operation label in the sales string. RetourTiers
		/// always reads "Annulation"; any other unlisted type depends on the annulation flag and
		/// gives an empty label when it is false.
		/// </summary>
		public static string GetTypeOperation(RepCommon.TypeDebit typedebit, bool annulation)
		{
			switch (typedebit)
			{
				case RepCommon.TypeDebit.Vente:
					return "Vente";
				case RepCommon.TypeDebit.FraisDeCaisse:
					return "FraisDeCaisse";
				case RepCommon.TypeDebit.RetourTiers:
					return "Annulation";

				default:
					if (annulation)
						return "Annulation";
					else
						return "";
			}
		}

		/// <summary>
		/// Field order in the result: per-rate amount groups, a payment total, then time, line
		/// number and operation label, then the chain marker.
		/// </summary>
		private static string GetChaineVenteASigner(ContexteMetier contextemetier, long No_LigVte, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			// One row per distinct taxe1, ordered by rate, so the groups come out in a fixed
			// order; sum(pvt-remise) is the net amount for that rate.
			contextemetier.SQLReader($"SELECT sum(pvt-remise), taxe1 FROM detvte WHERE no_ligvte = {No_LigVte} GROUP BY taxe1 ORDER BY taxe1", delegate (RepGestionSQL.SQLReaderResult data)
			{
				// Amount and four-digit rate code are appended back to back, so 12.50 at a taxe1
				// of 1.2 gives "12502000".
				chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(0))}");
				chaine.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(1)));
			});
			// An empty builder here means no detail rows came back, so a zero amount is written to
			// keep an amount field at the start.
			if (chaine.Length == 0)
				chaine.Append(Signature.FormatNF525DocumentDecimal(decimal.Zero) + ", ");

			bool test = false;
			// SUM over no matching rows yields NULL, which the IsDBNull test skips; test stays
			// false and the negative-payment query runs next.
			contextemetier.SQLReader($"SELECT sum(rg) FROM modreg WHERE no_ligvte = {No_LigVte} and rg > 0", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (data.DataReader.IsDBNull(0))
					return;
				chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(0))},");
				test = true;
			});

			// The sum of negative payments is used only when no positive payment exists; if both
			// sums are NULL the zero fallback below is written instead.
			if (!test)
				contextemetier.SQLReader($"SELECT sum(rg) FROM modreg WHERE no_ligvte = {No_LigVte} and rg < 0", delegate (RepGestionSQL.SQLReaderResult data)
				{
					if (data.DataReader.IsDBNull(0))
						return;
					chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(0))},");
					test = true;
				});

			if (!test)
				chaine.Append(Signature.FormatNF525DocumentDecimal(decimal.Zero) + ",");

			// Adds the sale time, the formatted line number and the label GetTypeOperation derives
			// from typevente and annulation.
			contextemetier.SQLReader($@"SELECT l.heure, typevente, annulation
                                    FROM ligvte as l                                   
                                    WHERE no_ligvte = { No_LigVte }", delegate (RepGestionSQL.SQLReaderResult data)
			{
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(0))},{Signature.FormatNF525DocumentTicket(No_LigVte)},{GetTypeOperation((RepCommon.TypeDebit)data.DataReader.GetInt32(1), data.DataReader.GetBoolean(2))},");
				test = true;
			});

			string first = "N";
			string oldsigne = "";

			// 16384 is 1 << 14, the shift FormatTicketNF525Document applies to the jour part. This
			// key therefore keeps the same low 14 bits with a jour part one lower: 81923 (jour 5,
			// numticket 3) looks up 65539 (jour 4, numticket 3).
			contextemetier.SQLReader($"SELECT signature FROM ligvte WHERE no_ligvte = {No_LigVte - 16384}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					// Only a value with exactly three tab-separated fields is used, and only its
					// third field is chained; any other field count counts as a break.
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			// A missing row, a NULL or malformed signature, or an empty third field all leave
			// first at "N", so the string gets "N," and a break is logged for this line.
			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage ticket '{No_LigVte}'");
			}
			// Entries are appended, so callers can read them at indexes 0 and 1 only because they
			// pass a fresh list.
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();

		}
		/// <summary>
		/// Builds and signs the sales string, then returns "flag\tprevious\tsignature"; List[0] and
		/// List[1] exist because the builder adds both entries whenever it receives a list.
		/// </summary>
		public static string GetChaineVente(ContexteMetier contextemetier, long No_LigVte)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineVenteASigner(contextemetier, No_LigVte, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion

		#region Pour un duplicata e-submit
		/// <summary>
		/// Passes a null list, so only the unsigned duplicate text comes back.
		/// </summary>
		public static string GetChaineDuplicataASigner(ContexteMetier contextemetier, long No_Duplicata)
		{
			return Signature.GetChaineDuplicataASigner(contextemetier, No_Duplicata, null);
		}

		/// <summary>
		/// Duplicate print string: internal number, document kind, user code, time and
		/// ticket-or-invoice number, then the chain marker.
		/// </summary>
		private static string GetChaineDuplicataASigner(ContexteMetier contextemetier, long No_Duplicata, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			long no_duplicata = 0;

			// The COALESCE at index 5 takes the sales line number and falls back to the invoice
			// number, so one field serves both ticket and invoice duplicates.
			contextemetier.SQLReader($@"SELECT d.no_duplicata, d.type_impression, d.no_duplicata, ru.code_user, d.heure, COALESCE(d.no_ligvte, d.no_facture), d.version
                    FROM duplicata as d 
                    LEFT JOIN rev_user as ru USING(no_rev_user) 
                    LEFT JOIN ligvte as l USING(no_ligvte) 
                    LEFT JOIN rev_entite as re USING(no_rev_entite)
                    LEFT JOIN entvte as e USING(no_entvte) 
                    WHERE no_duplicata = {No_Duplicata} ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				// no_duplicata lives outside the callback because the chain lookup needs it. If no
				// row matches, it stays 0, the lookup key becomes -16384 and the audit message
				// names 0.
				no_duplicata = data.DataReader.GetInt64(0);
				long No_duplicata = data.DataReader.GetInt64(2);
				long No_User = data.DataReader.GetInt64(3);

				chaine.Append($"{Signature.FormatNF525DocumentNoInterne(no_duplicata)},");
				// Rows whose stored version has major 10 or above use the enum description of
				// type_impression. Older rows write "TICKET" for 0 and "FACTURE" for any other
				// value.
				if (RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version"))).Major >= 10)
				{
					chaine.Append($"{TemplateObjet.EnumDescription.ReturnDescription((RepCommon.TypeDocumment)data.DataReader.GetInt32(1))},");
				}
				else
				{
					chaine.Append($"{(data.DataReader.GetInt32(1) == 0 ? "TICKET" : "FACTURE")},");
				}
				chaine.Append($"{Signature.FormatNF525DocumentNoInterne(No_User)},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(4))},");
				chaine.Append($"{FormatNF525DocumentTicket(data.DataReader.GetInt64(5))},");
			});

			string first = "N";
			string oldsigne = "";

			// Same 1 << 14 step as the sales chain, applied to the duplicate number read above.
			contextemetier.SQLReader($"SELECT signature FROM duplicata WHERE no_duplicata = {no_duplicata - 16384}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage duplicata '{no_duplicata}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();

		}

		/// <summary>
		/// Signs the duplicate string and returns the tab-separated triple of flag, previous
		/// signature and signature.
		/// </summary>
		public static string GetChaineDuplicata(ContexteMetier contextemetier, long No_Duplicata)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineDuplicataASigner(contextemetier, No_Duplicata, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion

		#region Pour un grand total journalier
		/// <summary>
		/// Takes nur before the date, unlike the list-taking overload it calls, and passes a null
		/// list so only the text is returned.
		/// </summary>
		public static string GetChaineGrandTotalJournalierASigner(ContexteMetier contextemetier, int nur, DateTime DateTraitement, string complement)
		{
			return Signature.GetChaineGrandTotalJournalierASigner(contextemetier, DateTraitement, nur, complement, null);
		}

		/// <summary>
		/// complement is spliced into the column names (montantpartaux, gt, gtr, signature), so one
		/// method covers several sets of totals in the same row. An empty or "_ds" complement is
		/// labelled Ticket; any other is labelled Facture.
		/// </summary>
		public static string GetChaineGrandTotalJournalierASigner(ContexteMetier contextemetier, DateTime DateTraitement, int nur, string complement, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			// The key is the eight yyyyMMdd digits followed by nur's digits, so nur 3 adds one
			// digit and nur 12 adds two. A negative nur puts a minus sign mid-string and
			// Convert.ToInt64 throws FormatException.
			long code_grandtotal = Convert.ToInt64($"{DateTraitement:yyyyMMdd}{nur}");

			// montantpartaux is appended as stored text, followed by gt and gtr in hundredths, the
			// closing time and the key itself.
			contextemetier.SQLReader($@"SELECT montantpartaux{complement}, gt{complement}, gtr{complement}, heurecloture , version  
                                                    FROM grandtotal as e                                                    
                                                    WHERE code_grandtotal = '{code_grandtotal}' ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				chaine.Append(data.DataReader.GetString(0));
				chaine.Append($",{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(1))},");
				chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(2))},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(3))},");
				chaine.Append($"{FormatNF525DocumentGrandTotalTicket(code_grandtotal)},");

				// From version major 10 the document class and "GTJ" are added as one more field;
				// older rows omit it.
				if (RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version"))).Major >= 10)
				{
					if (complement == "" || complement.ToLower() == "_ds")
					{
						chaine.Append("Ticket ");
					}
					else
					{
						chaine.Append("Facture ");
					}
					chaine.Append($"GTJ,");
				}
			});

			string first = "N";
			string oldsigne = "";

			// The predecessor is found through no_grandtotal rather than the date key: it is the
			// row whose no_grandtotal is 16384 below the current row's, read from the signature
			// column for the same complement.
			contextemetier.SQLReader($@"SELECT signature{complement} FROM grandtotal WHERE no_grandtotal IN(SELECT no_grandtotal - 16384 FROM grandtotal WHERE code_grandtotal = {code_grandtotal})", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage code_grandtotal{complement} '{code_grandtotal}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();

		}

		/// <summary>
		/// Signs the daily grand-total string for this date, nur and complement and returns flag,
		/// previous signature and signature joined by tabs.
		/// </summary>
		public static string GetChaineGrandTotalJournalier(ContexteMetier contextemetier, DateTime DateTraitement, int nur, string complement)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineGrandTotalJournalierASigner(contextemetier, DateTraitement, nur, complement, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion


		#region Pour un duplicata e-submit Facture


		/// <summary>
		/// Passes a null list, so only the unsigned invoice text comes back.
		/// </summary>
		public static string GetChaineFactureASigner(ContexteMetier contextemetier, long No_Facture)
		{
			return Signature.GetChaineFactureASigner(contextemetier, No_Facture, null);
		}

		/// <summary>
		/// Invoice string: per-rate amounts as stored, pvtttc in hundredths, time, the two labels
		/// from version 10, then codefsoc, annee, formatted codefacture, raisonsociale and
		/// code_postal, then the chain marker.
		/// </summary>
		private static string GetChaineFactureASigner(ContexteMetier contextemetier, long No_Facture, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			// The callback reads with a running index i, so adding or moving a column in this
			// SELECT shifts every later read.
			contextemetier.SQLReader($@"SELECT f.montantpartaux, f.pvtttc, f.heure, COALESCE(f.sens, 0), f.type, f.codefsoc, f.annee, f.codefacture, re.raisonsociale, re.code_postal, re.tva_intra, f.version 
                                                    FROM facture as f 
                                                    LEFT JOIN rev_entite as re USING(no_rev_entite)
                                                    WHERE no_facture = {No_Facture} ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				System.Version version = RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version")));

				int i = 0;
				// C# evaluates ++i in argument order, left to right, so each read takes the next
				// column of the SELECT list.
				chaine.Append(data.DataReader.GetString(i));
				chaine.Append($",{FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++i))},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(++i))},");

				string avoirfacture;
				// A NULL sens becomes 0 through COALESCE and is labelled "Autre", like any value
				// other than -1 or 1.
				switch (data.DataReader.GetInt32(++i))
				{
					case -1: avoirfacture = "Facture"; break;
					case 1: avoirfacture = "Avoir"; break;
					default: avoirfacture = "Autre"; break;
				}

				string destockage;
				// A type outside 0 to 2 gives an empty label, which leaves only its comma in the
				// version-10 field.
				switch (data.DataReader.GetInt32(++i))
				{
					case 0: destockage = "Ticket"; break;
					case 1: destockage = "Destockage"; break;
					case 2: destockage = "Interne"; break;
					default: destockage = ""; break;
				}

				// Older invoices omit both labels, so the number of fields depends on the stored
				// version.
				if (version.Major >= 10)
				{
					chaine.AppendFormat("{0},{1},", destockage, avoirfacture);
				}

				chaine.Append(string.Format("{0},{1},{2},{3},{4},", data.DataReader.GetString(++i), data.DataReader.GetString(++i), FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++i)), data.DataReader.GetString(++i), data.DataReader.GetString(++i), data.DataReader.GetString(++i)));
			});

			string first = "N";
			string oldsigne = "";

			// Same 1 << 14 step as the sales chain, applied to the invoice number.
			contextemetier.SQLReader($"SELECT signature FROM facture WHERE no_facture = {No_Facture - 16384}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage facture '{No_Facture}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();

		}

		/// <summary>
		/// Signs the invoice string and returns the tab-separated triple for that invoice.
		/// </summary>
		public static string GetChaineFacture(ContexteMetier contextemetier, long No_Facture)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineFactureASigner(contextemetier, No_Facture, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}

		#endregion


		#region Pour un grand total mensuel (e-submit)
		/// <summary>
		/// Passes a null list, so only the unsigned monthly text comes back.
		/// </summary>
		public static string GetChaineGrandTotalPeriodeASigner(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement)
		{
			return Signature.GetChaineGrandTotalPeriodeASigner(contextemetier, MoisTraitement, nur, complement, null);
		}

		/// <summary>
		/// Monthly counterpart of the daily total. The key is yyyyMM followed by nur, and the
		/// predecessor is the same nur in the previous calendar month rather than a 16384 step.
		/// </summary>
		private static string GetChaineGrandTotalPeriodeASigner(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			// The key goes into the SQL unquoted as a number, and column 4 echoes it back as text
			// into the string.
			contextemetier.SQLReader($@"SELECT montantpartaux{complement}, gt{complement}, gtr{complement}, heurecloture, code_grandtotalperiode, version   
                                                    FROM grandtotalperiode as e 
                                                    WHERE code_grandtotalperiode = {MoisTraitement:yyyyMM}{nur} ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				chaine.Append(data.DataReader.GetString(0));
				chaine.Append($",{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(1))},");
				chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(2))},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(3))},");
				chaine.Append($"{data.DataReader.GetString(4)},");

				// Same version-10 Ticket/Facture rule as the daily total, tagged "GTM".
				if (RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version"))).Major >= 10)
				{
					if (complement == "" || complement.ToLower() == "_ds")
					{
						chaine.Append("Ticket ");
					}
					else
					{
						chaine.Append("Facture ");
					}
					chaine.Append($"GTM,");
				}
			});

			string first = "N";
			string oldsigne = "";

			// AddMonths(-1) crosses the year boundary, so a January key chains to December of the
			// year before with the same nur.
			contextemetier.SQLReader($@"SELECT signature{complement} FROM grandtotalperiode WHERE code_grandtotalperiode = {MoisTraitement.AddMonths(-1):yyyyMM}{nur}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage grandtotalperiode{complement} {"en date de saisie"} '{MoisTraitement:yyyyMM}{nur}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();
		}

		/// <summary>
		/// Signs the monthly grand-total string and returns flag, previous signature and signature
		/// joined by tabs.
		/// </summary>
		public static string GetChaineGrandTotalPeriode(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineGrandTotalPeriodeASigner(contextemetier, MoisTraitement, nur, complement, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion


		#region Pour un grand total Exercice mensuel (e-submit)

		/// <summary>
		/// Passes a null list, so only the unsigned exercise-period text comes back.
		/// </summary>
		public static string GetChaineGrandTotalPeriodeExerciceASigner(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement)
		{
			return Signature.GetChaineGrandTotalPeriodeExerciceASigner(contextemetier, MoisTraitement, nur, complement, null);
		}

		/// <summary>
		/// Same layout and month-to-month chaining as the monthly total, read from
		/// grandtotalperiodeexercice and tagged "GTE" from version 10.
		/// </summary>
		private static string GetChaineGrandTotalPeriodeExerciceASigner(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			contextemetier.SQLReader($@"SELECT montantpartaux{complement}, gt{complement}, gtr{complement}, heurecloture, code_grandtotalperiodeexercice, version  
                                                    FROM grandtotalperiodeexercice as e 
                                                    WHERE code_grandtotalperiodeexercice = {MoisTraitement:yyyyMM}{nur} ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				chaine.Append(data.DataReader.GetString(0));
				chaine.Append($",{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(1))},");
				chaine.Append($"{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(2))},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(3))},");
				chaine.Append($"{data.DataReader.GetString(4)},");

				if (RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version"))).Major >= 10)
				{
					if (complement == "" || complement.ToLower() == "_ds")
					{
						chaine.Append("Ticket ");
					}
					else
					{
						chaine.Append("Facture ");
					}
					chaine.Append($"GTE,");
				}
			});

			string first = "N";
			string oldsigne = "";

			// Chains to the previous month's row with the same nur, reading the signature column
			// that matches complement.
			contextemetier.SQLReader($@"SELECT signature{complement} FROM grandtotalperiodeexercice WHERE code_grandtotalperiodeexercice = {MoisTraitement.AddMonths(-1):yyyyMM}{nur}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage grandtotalperiodeexercice{complement} {"en date de saisie"} '{MoisTraitement:yyyyMM}{nur}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();
		}

		/// <summary>
		/// Signs the exercise-period string and returns the tab-separated triple.
		/// </summary>
		public static string GetChaineGrandTotalPeriodeExercice(ContexteMetier contextemetier, DateTime MoisTraitement, int nur, string complement)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineGrandTotalPeriodeExerciceASigner(contextemetier, MoisTraitement, nur, complement, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion

		#region FormatageNF525

		/// <summary>
		/// Wraps the number in a one-element array for the shared formatting routine, the form used
		/// for line numbers in the sales string.
		/// </summary>
		public static string FormatNF525DocumentTicket(long numero)
		{
			return RepCommon.ProcedureFormatage.PFormatNF525DocumentNoInterne(null, null, new object[] { numero });
		}

		/// <summary>
		/// Reverses the packing: the last nine characters are jour, the rest numticket, and the
		/// result is (jour &lt;&lt; 14) + numticket. "12000000005" gives jour 5 and numticket 12,
		/// so 5 × 16384 + 12 = 81932. Null, non-numeric text, and strings of nine characters or
		/// fewer (no numticket digits) all return null through the catch.
		/// </summary>
		public static long? FormatTicketNF525Document(string NF525Document)
		{
			if (NF525Document != null)
			{
				try
				{
					long jour = Convert.ToInt64(NF525Document.Substring(Math.Max(0, NF525Document.Length - 9), Math.Min(9, NF525Document.Length)));
					long numticket = Convert.ToInt64(NF525Document.Substring(0, Math.Max(0, NF525Document.Length - 9)));
					// This shift by 14 is the same 16384 step that the chain lookups subtract.
					return (jour << 14) + numticket;
				}
				catch
				{

				}
			}
			return null;
		}

		/// <summary>
		/// Grand-total keys are written as plain digits with no further formatting.
		/// </summary>
		public static string FormatNF525DocumentGrandTotalTicket(long numero)
		{
			return numero.ToString();
		}

		public static string FormatNF525DocumentGDH(DateTime date)
		{
			return RepCommon.ProcedureFormatage.PFormatNF525DocumentGDH(null, null, new object[] { date });
		}

		public static string FormatNF525DocumentDate(DateTime date)
		{
			return RepCommon.ProcedureFormatage.PFormatNF525DocumentDate(null, null, new object[] { date });
		}

		public static string FormatNF525DocumentNoInterne(long no_interne)
		{
			return RepCommon.ProcedureFormatage.PFormatNF525DocumentNoInterne(null, null, new object[] { no_interne });
		}

		public static string FormatNF525DocumentNoInterne2(long no_interne)
		{
			return RepCommon.ProcedureFormatage.PFormatNF525DocumentNoInterne2(null, null, new object[] { no_interne });
		}


		/// <summary>
		/// Converts to whole hundredths using Math.Round's default to-even rounding on decimal:
		/// 12.345 gives "1234", 12.355 gives "1236" and -5.5 gives "-550".
		/// </summary>
		public static string FormatNF525DocumentDecimal(decimal valeur)
		{
			return ((long)Math.Round((valeur * 100))).ToString();
		}

		/// <summary>
		/// Subtracts 1, scales to ten-thousandths and pads to at least four digits: 1.2 gives
		/// "2000", 1.055 gives "0550" and 1 gives "0000".
		/// </summary>
		public static string FormatNF525DocumentTaxe(decimal valeur)
		{
			return String.Format("{0:0000}", ((long)Math.Round((valeur - 1) * 10000)));
		}

		/// <summary>
		/// Scales to ten-thousandths with no offset or padding: 0.2 gives "2000" and 0.055 gives
		/// "550".
		/// </summary>
		public static string FormatNF525DocumentTaux(decimal valeur)
		{
			return ((long)Math.Round((valeur * 10000))).ToString();
		}

		/// <summary>
		/// Delegates version formatting to the shared routine with the same one-element argument
		/// array.
		/// </summary>
		public static string FormatNF525Version(long valeur)
		{
			return RepCommon.ProcedureFormatage.PFormatVersion(null, null, new object[] { valeur });
		}

		#endregion                              

		#region Pour les Grand Tickets

		/// <summary>
		/// Passes a null list, so only the unsigned grand-ticket text comes back.
		/// </summary>
		public static string GetChaineGrandTicketASigner(ContexteMetier contextemetier, long no_ligvte)
		{
			return Signature.GetChaineGrandTicketASigner(contextemetier, no_ligvte, null);
		}

		/// <summary>
		/// Grand-ticket string for a sales line: rate amounts as stored, gt in hundredths, closing
		/// time, formatted line number and, from version 10, "Ticket GTT,", followed by the chain
		/// marker.
		/// </summary>
		public static string GetChaineGrandTicketASigner(ContexteMetier contextemetier, long no_ligvte, List<string> List = default(List<string>))
		{
			StringBuilder chaine = new StringBuilder();

			contextemetier.SQLReader($@"SELECT montantpartaux, gt, heurecloture, version  
                                                    FROM grandticket as e                                                    
                                                    WHERE no_ligvte = {no_ligvte} ", delegate (RepGestionSQL.SQLReaderResult data)
			{
				chaine.Append(data.DataReader.GetString(0));
				chaine.Append($",{Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(1))},");
				chaine.Append($"{FormatNF525DocumentGDH(data.DataReader.GetDateTime(2))},");
				chaine.Append($"{FormatNF525DocumentNoInterne(no_ligvte)},");

				if (RepCommon.ProcedureFormatage.VersionExtaction(data.DataReader.GetInt64(data.DataReader.GetOrdinal("version"))).Major >= 10)
				{
					chaine.Append("Ticket ");
					chaine.Append($"GTT,");
				}
			});

			string first = "N";
			string oldsigne = "";

			// Same 1 << 14 step as the sales chain, so a grand ticket chains to the grand ticket
			// of the line with a jour part one lower.
			contextemetier.SQLReader($@"SELECT signature FROM grandticket WHERE no_ligvte = {no_ligvte - 16384}", delegate (RepGestionSQL.SQLReaderResult data)
			{
				if (!data.DataReader.IsDBNull(0))
				{
					string[] values = data.DataReader.GetString(0).Split('\t');
					if (values.Length == 3)
					{
						oldsigne = values[2];
						if (oldsigne != "")
						{
							first = "O";
							chaine.Append($"O,{oldsigne}");
						}
					}
				}
			});

			if (first == "N")
			{
				chaine.Append("N,");
				contextemetier.Logs.NF525.Audit90_DefautIntegrite($"Rupture de chaînage grandticket '{Signature.FormatNF525DocumentNoInterne(no_ligvte)}'");
			}
			if (List != null)
			{
				List.Add(first);
				List.Add(oldsigne);
			}

			return chaine.ToString();

		}

		/// <summary>
		/// Signs the grand-ticket string and returns the tab-separated triple of flag, previous
		/// signature and signature.
		/// </summary>
		public static string GetChaineGrandTicket(ContexteMetier contextemetier, long no_ligvte)
		{
			List<string> List = new List<string>();
			string signature = logger.Crypte.Signer(Signature.GetChaineGrandTicketASigner(contextemetier, no_ligvte, List));
			return List[0] + "\t" + List[1] + "\t" + signature;
		}
		#endregion

	}

}
