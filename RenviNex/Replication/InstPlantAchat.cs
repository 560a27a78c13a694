/*
 * Adds the quantities and purchase prices of a movement to purchase-plan detail rows in the client
 * database. _WriteSql first completes the instruction's fields with the model classification of
 * its critmod row. It then loads the active plans and the collection periods once per operation
 * space and caches them there, with _Plan recording that this was done. For each plan whose
 * collection, period, movement type and filter match, it builds a key condition and passes it to
 * _Enregistrement. _Enregistrement updates the matching detplan row, or inserts one when none
 * exists.
 */
namespace RenviNex.Replication
{
	using System;
	using System.Data;
	using System.Collections.Generic;

	using logger;
	using LoadResources;
	using RepCommon;
	using RepGestionSQL;
	using Npgsql;
	using TemplateObjet.API;

	/// <summary>
	/// Mise à jour des plans d'achat.
	/// </summary>
	public class InstPlantAchat : InstructionIU
	{
		/// <summary>
		/// Set once sizes have been mapped to client ids, so later plans and later writes on this
		/// instance reuse No_LibTailleMapp instead of looking the ids up again.
		/// </summary>
		private bool _MappTaille;

		/// <summary>
		/// Type de mouvement.
		/// </summary>
		public TypeMouvement TMvt
		{
			get { return _TMvt; }
			set { _TMvt = value; }
		}
		private TypeMouvement _TMvt;

		/// <summary>
		/// Détail par taille.
		/// </summary>
		public List<NiveauTaille> NTailles
		{
			get { return _NTailles; }
		}
		private List<NiveauTaille> _NTailles = new List<NiveauTaille>();

		/// <summary>
		/// Constructeur.
		/// </summary>
		public InstPlantAchat()
		{
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="Field">Champs de l'instruction.</param>
		/// <param name="NTaille">Détail par taille.</param>
		/// <param name="TMvt">Type de mouvement.</param>
		public InstPlantAchat(Field[] Field, List<NiveauTaille> NTaille, TypeMouvement TMvt)
			: base("entplan", Field)
		{
			// The caller's list is kept by reference, so the size mapping done in _WriteSql also
			// changes the caller's NiveauTaille objects.
			_NTailles = NTaille;
			_TMvt = TMvt;
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="Fields">Champs de l'instruction.</param>
		/// <param name="NTaille">Détail par taille.</param>
		/// <param name="TMvt">Type de mouvement.</param>
		public InstPlantAchat(Fields Fields, List<NiveauTaille> NTaille, TypeMouvement TMvt)
			: base("entplan", Fields)
		{
			_NTailles = NTaille;
			_TMvt = TMvt;
		}

		/// <summary>
		/// Retourne la requête Sql de l'instruction.
		/// </summary>
		/// <returns>Requête Sql.</returns>
		protected internal override string _SqlQuery()
		{
			return "";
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

			Filters.FilterComponent Filtre = new Filters.UserFilterComponent(new SqlDirectConnection(Operation._Environment.Daemon.SqlPool, Operation._SqlConnection), Operation._Environment.UserParams, "");
			// Declares the tables behind the aliases m, c and a, which are the aliases the article
			// query below uses, so each translated plan filter can be placed in that query's WHERE
			// clause.
			Filtre.FilterQuery("FROM modele AS m, critmod AS c, article AS a");

			IDbCommand Command = _Operation._SqlConnection.CreateCommand();

			#region Lecture des critères du modèle

			// The classification columns are added to _Fields here so that the ValeurChamp calls
			// in the article condition and the detail key can find them.
			if (TypeInstruction == default(TypeInstruction))
			{
				Command.CommandText = string.Format("SELECT c.no_niveau1, c.no_niveau2, c.no_niveau3, c.no_niveau4, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_marque, m.no_sous_famille, f.no_famille, f.no_rayon FROM critmod AS c LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille) WHERE c.no_critmod = '{0}'", _Fields.ValeurChamp("no_critmod"));

				IDataReader Data = null;

				try
				{
					Data = new DataZalvaren(Command.ExecuteReader());

					if (!Data.Read())
					{
						// With no critmod row the write stops here: no return is registered and
						// TypeInstruction is left unchanged.
						return;
					}

					_Fields.Add(new Field("no_niveau1", Data.GetString(0)));
					_Fields.Add(new Field("no_niveau2", Data.GetString(1)));
					_Fields.Add(new Field("no_niveau3", Data.GetString(2)));
					_Fields.Add(new Field("no_niveau4", Data.GetString(3)));
					_Fields.Add(new Field("no_categorie1", Data.GetString(4)));
					_Fields.Add(new Field("no_categorie2", Data.GetString(5)));
					_Fields.Add(new Field("no_categorie3", Data.GetString(6)));
					_Fields.Add(new Field("no_categorie4", Data.GetString(7)));
					_Fields.Add(new Field("no_marque", Data.GetString(8)));
					_Fields.Add(new Field("no_sous_famille", Data.GetString(9)));
					_Fields.Add(new Field("no_famille", Data.GetString(10)));
					_Fields.Add(new Field("no_rayon", Data.GetString(11)));
				}
				catch (Exception E)
				{
					throw new UEG_Exception(E, 16777314, LoadPack.Translate("Lecture des plans"));
				}
				finally
				{
					if (Data != null)
					{
						Data.Close();
					}
					Data = null;
				}
			}

			#endregion

			#region Lecture des plans actifs

			// The plans and the collection list are shared by every instruction of the operation,
			// so they are read only on the first call, before _Plan is set.
			if (!_Operation._EspaceOperation._Plan)
			{
				if (_Operation._EspaceOperation._InfoPlans == null)
				{
					_Operation._EspaceOperation._InfoPlans = new List<_InfoPlan>();
				}

				if (_Operation._EspaceOperation._ListCollection == null)
				{
					_Operation._EspaceOperation._ListCollection = new List<string>();
				}

				Command.CommandText = "SELECT no_entplan, filtrexml, niveaudetail, no_collection FROM entplan WHERE maj = 2 AND quarantaine = 0";

				IDataReader DataPlan = null;

				try
				{
					DataPlan = new DataZalvaren(Command.ExecuteReader());

					while (DataPlan.Read())
					{
						_InfoPlan InfoPlan = new _InfoPlan();
						InfoPlan.No_EntPlan = DataPlan.GetString(0);
						Filtre.XMLFilter = DataPlan.GetString(1);
						// One filter object is reused for every plan: assigning the XML
						// regenerates SQLFilter. An empty filter becomes "true" so the condition
						// stays valid once it is joined with AND.
						InfoPlan.SQLFiltrer = Filtre.SQLFilter == "" ? "true" : Filtre.SQLFilter;
						InfoPlan.NiveauDetail = (ElementDeSaisie)DataPlan.GetInt32(2);
						InfoPlan.No_Collection = DataPlan.GetString(3);

						_Operation._EspaceOperation._InfoPlans.Add(InfoPlan);

						// The collection list is kept without duplicates because it feeds the IN
						// clause of the collection query.
						if (_Operation._EspaceOperation._ListCollection.IndexOf(InfoPlan.No_Collection) < 0)
						{
							_Operation._EspaceOperation._ListCollection.Add(InfoPlan.No_Collection);
						}
					}
				}
				catch (Exception E)
				{
					throw new UEG_Exception(E, 16777314, LoadPack.Translate("Lecture des plans"));
				}
				finally
				{
					if (DataPlan != null)
					{
						DataPlan.Close();
					}
					DataPlan = null;
				}
			}

			#endregion

			if (_Operation._EspaceOperation._InfoPlans.Count > 0)
			{
				if (this.Instructions.Count != 0)
				{
					// These child instructions, including detplan inserts that _Enregistrement
					// appended during an earlier write, are written before any plan is updated.
					foreach (object Instruction in this.Instructions)
					{
						((Instruction)Instruction)._WriteSql(Operation, Version, NoReturns);
					}
				}

				if (Operation._EspaceOperation._DicCollection == null)
				{
					Operation._EspaceOperation._DicCollection = new Dictionary<string, DateTime[]>();
				}

				#region Lecture des collections

				if (!_Operation._EspaceOperation._Plan)
				{
					// For each collection the query reads its start date and the earliest later
					// start date, which gives the half-open period from its own start up to the
					// next collection's start.
					Command.CommandText = string.Format("SELECT DISTINCT c.no_collection, c.date_debut, (SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > c.date_debut) FROM collection AS c WHERE no_collection IN({0})", StringSQL.GenerationIN(_Operation._EspaceOperation._ListCollection));

					IDataReader DataCollection = null;

					try
					{
						DataCollection = new DataZalvaren(Command.ExecuteReader());

						while (DataCollection.Read())
						{
							_Operation._EspaceOperation._DicCollection.Add(DataCollection.GetString(0), new DateTime[] { DataCollection.GetDateTime(1), DataCollection.GetDateTime(2) });
						}
					}
					catch (Exception E)
					{
						throw new UEG_Exception(E, 16777314, LoadPack.Translate("Lecture des plans"));
					}
					finally
					{
						if (DataCollection != null)
						{
							DataCollection.Close();
						}
						DataCollection = null;
					}
				}

				#endregion

				// Set after the collections are cached so later instructions in the same operation
				// skip both reads.
				_Operation._EspaceOperation._Plan = true;

				#region Mise à jour des plans

				foreach (_InfoPlan InfoPlan in _Operation._EspaceOperation._InfoPlans)
				{
					// Plans of another collection, or of a collection the period query did not
					// return, are skipped.
					if (InfoPlan.No_Collection != this.Fields.ValeurChamp("no_collection") || !_Operation._EspaceOperation._DicCollection.ContainsKey(InfoPlan.No_Collection))
					{
						continue;
					}

					// A transfer only counts in plans whose detail level includes the store.
					if (_TMvt == TypeMouvement.Tra && (InfoPlan.NiveauDetail & ElementDeSaisie.Magasin) != ElementDeSaisie.Magasin)
					{
						continue;
					}

					// Orders are counted whatever their date. Other movements must fall in the
					// period, and the upper bound is excluded, so a movement dated on the next
					// collection's start belongs to the next collection.
					if (_TMvt != TypeMouvement.Cde)
					{
						DateTime DateMvt = StringSQL.FromSQLDateTime(this.Fields.ValeurChamp("date"));
						if (DateMvt < _Operation._EspaceOperation._DicCollection[InfoPlan.No_Collection][0] || DateMvt >= _Operation._EspaceOperation._DicCollection[InfoPlan.No_Collection][1])
						{
							continue;
						}
					}

					// Every value is escaped before it is inserted. Together with the plan filter,
					// the query checks that at least one article matches the movement's store and
					// its full classification.
					string ConditionArticle = string.Format("a.no_magasin = '{0}' AND m.no_marque = '{1}' AND m.no_sous_famille = '{2}' AND m.no_categorie1 = '{3}' AND m.no_categorie2 = '{4}' AND m.no_categorie3 = '{5}' AND m.no_categorie4 = '{6}' AND c.no_niveau1 = '{7}' AND c.no_niveau2 = '{8}' AND c.no_niveau3 = '{9}' AND c.no_niveau4 = '{10}' AND f.no_famille = '{11}' AND f.no_rayon = '{12}'"
					                                        , Array.ConvertAll(new string[] { this.Fields.ValeurChamp("no_magasin"), this.Fields.ValeurChamp("no_marque"), this.Fields.ValeurChamp("no_sous_famille")
					                                        , this.Fields.ValeurChamp("no_categorie1"), this.Fields.ValeurChamp("no_categorie2"), this.Fields.ValeurChamp("no_categorie3"), this.Fields.ValeurChamp("no_categorie4")
					                                        , this.Fields.ValeurChamp("no_niveau1"), this.Fields.ValeurChamp("no_niveau2"), this.Fields.ValeurChamp("no_niveau3"), this.Fields.ValeurChamp("no_niveau4")
					                                        , this.Fields.ValeurChamp("no_famille"), this.Fields.ValeurChamp("no_rayon") }, FormatString.SqlEscape));

					string Sql = "";

					// Only PostgreSQL connections are handled; any other connection type throws.
					if (Operation._SqlConnection is NpgsqlConnection)
					{
						Sql = string.Format("SELECT no_article FROM article AS a LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille) WHERE {1} AND {0} LIMIT 1", InfoPlan.SQLFiltrer, ConditionArticle);
					}
					else
					{
						throw new TypeBaseNonSupporter();
					}

					Command.CommandText = Sql;
					object Resultat = Command.ExecuteScalar();

					// If no article passes both the plan filter and the classification, this plan
					// is left unchanged.
					if (Resultat == null || Resultat == DBNull.Value)
					{
						continue;
					}

					// Condition sur le détail du plan
					string Condition = string.Format("no_entplan = '{0}'", InfoPlan.No_EntPlan);

					foreach (ElementDeSaisie Element in Enum.GetValues(typeof(ElementDeSaisie)))
					{
						if (Element != 0 && (InfoPlan.NiveauDetail & Element) != 0 && Element != ElementDeSaisie.Taille)
						{
							string Champ = TagNInterne.Return(InfoPlan.NiveauDetail & Element);
							Condition += string.Format(" AND {0} = '{1}'", Champ, FormatString.SqlEscape(this.Fields.ValeurChamp(Champ)));
						}
					}

					// Without a size level, all sizes are merged into one total whose No_LibTaille
					// stays empty, so no size condition is added. For example, sizes (2, 10.5) and
					// (3, 15) give Qte 5 and PA 25.5.
					if ((InfoPlan.NiveauDetail & ElementDeSaisie.Taille) == 0)
					{
						// Cumul de toutes les tailles
						int Qte = 0;
						decimal PA = 0;

						foreach (NiveauTaille Taille in _NTailles)
						{
							Qte += Taille.Qte;
							PA += Taille.PA;
						}

						NiveauTaille Total = new NiveauTaille();
						Total.PA = PA;
						Total.Qte = Qte;

						List<NiveauTaille> LTotal = new List<NiveauTaille>();
						LTotal.Add(Total);

						_Enregistrement(LTotal, Condition, InfoPlan);
					}
					else
					{
						if (!_MappTaille)
						{
							foreach (NiveauTaille Taille in _NTailles)
							{
								// Maps each size id to its client id so the id can be used in
								// detplan conditions and inserts.
								Taille.No_LibTailleMapp = _ReturnRNoInterne("no_libtaille", Taille.No_LibTaille, "libtaille", null);
							}
							_MappTaille = true;
						}

						_Enregistrement(_NTailles, Condition, InfoPlan);
					}
				}

				#endregion
			}
			else
			{
				_Operation._EspaceOperation._Plan = true;
			}

			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(Return);
		}

		/// <summary>
		/// Enregistre les quantités et prix d'achat dans le détail du plan.
		/// </summary>
		/// <param name="List">Détail par taille.</param>
		/// <param name="Condition">Condition sur le détail du plan.</param>
		/// <param name="InfoPlan">Plan concerné.</param>
		private void _Enregistrement(List<NiveauTaille> List, string Condition, _InfoPlan InfoPlan)
		{
			// Collects the returns of the detail inserts; they are kept only inside this method.
			NoReturns NoReturnsPlan = new NoReturns();
			string ConditionTaille = "";

			foreach (NiveauTaille Taille in List)
			{
				// Only rows that carry a size id are keyed on size, and the mapped id is used, not
				// the source one.
				if (Taille.No_LibTaille != "")
				{
					ConditionTaille = Condition + string.Format(" AND no_libtaille = '{0}'", Taille.No_LibTailleMapp);
				}
				else
				{
					ConditionTaille = Condition;
				}

				IDbCommand Command = _Operation._SqlConnection.CreateCommand();
				string Sql = "";

				// Orders add to the remaining-order quantity and amount; every other movement type
				// adds to the in-progress columns. Both add to the stored values rather than
				// replacing them.
				if (_TMvt == TypeMouvement.Cde)
				{
					Sql = string.Format("UPDATE detplan SET qterestcde = qterestcde + {0}, parestcde = parestcde + {1} WHERE {2}", Taille.Qte, StringSQL.FormatSQLDecimal(Taille.PA), ConditionTaille);
				}
				else
				{
					Sql = string.Format("UPDATE detplan SET qteencours = qteencours + {0}, paencours = paencours + {1} WHERE {2}", Taille.Qte, StringSQL.FormatSQLDecimal(Taille.PA), ConditionTaille);
				}

				Command.CommandText = Sql;
				int NbLignes = Command.ExecuteNonQuery();

				// The key must identify at most one detail row; a wider match throws instead of
				// spreading the amounts.
				if (NbLignes > 1)
				{
					throw new UEG_Exception(16777314, LoadPack.Translate("Ecriture de plan multiple"));
				}

				// When no row matches, a row is created with the same key values, and the amounts
				// become its initial values.
				if (NbLignes == 0)
				{
					// Création de la ligne de détail du plan
					Fields FieldsPlan = new Fields();
					FieldsPlan.Add(new Field("no_entplan", InfoPlan.No_EntPlan));

					// Uses the same flag walk as the key condition in _WriteSql, so the inserted
					// row matches the condition the next update will use.
					foreach (ElementDeSaisie Element in Enum.GetValues(typeof(ElementDeSaisie)))
					{
						if (Element != 0 && (InfoPlan.NiveauDetail & Element) != 0 && Element != ElementDeSaisie.Taille)
						{
							string Champ = TagNInterne.Return(InfoPlan.NiveauDetail & Element);
							FieldsPlan.Add(new Field(Champ, this.Fields.ValeurChamp(Champ)));
						}
					}

					if (Taille.No_LibTaille != "")
					{
						FieldsPlan.Add(new Field("no_libtaille", Taille.No_LibTailleMapp));
					}

					Field FieldQte = null;
					Field FieldPA = null;

					if (_TMvt == TypeMouvement.Cde)
					{
						FieldQte = new Field("qterestcde", Taille.Qte);
						FieldPA = new Field("parestcde", Taille.PA);
					}
					else
					{
						FieldQte = new Field("qteencours", Taille.Qte);
						FieldPA = new Field("paencours", Taille.PA);
					}

					FieldsPlan.Add(FieldQte);
					FieldsPlan.Add(FieldPA);

					InstructionInsert Insert = new InstructionInsert("detplan", FieldsPlan.ToArray());
					// The insert gets its own replication id and is written at once with version
					// 1.
					Insert.NewIdReplicateur();
					Insert._WriteSql(_Operation, 1d, NoReturnsPlan);

					FieldsPlan.Remove(FieldQte);
					FieldsPlan.Remove(FieldPA);

					// Keeping the insert lets the next _WriteSql on this instance write it again
					// before its updates.
					this.Instructions.Add(Insert);
				}
			}
		}

		/// <summary>
		/// Indique si le type de mouvement est pris en compte dans les plans.
		/// </summary>
		/// <param name="Type">Type de mouvement.</param>
		/// <returns>Vrai si le mouvement est pris en compte.</returns>
		public static bool GetTypeMvt(TypeMvt Type)
		{
			// Rejects every code at or above 256 and the codes 128, 131, 132 and 137, the same set
			// SqlTypeMvt excludes in SQL. For example, 130 gives true, while 131 and 300 give
			// false.
			if ((int)Type >= 256 || (int)Type == 132 || (int)Type == 128 || (int)Type == 131 || (int)Type == 137)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Retourne la condition Sql des types de mouvement pris en compte dans les plans.
		/// </summary>
		/// <param name="Alias">Alias de la table.</param>
		/// <returns>Condition Sql.</returns>
		public static string SqlTypeMvt(string Alias)
		{
			// Alias qualifies every comparison; for alias m this gives "m.flag_type < 256 AND
			// m.flag_type <> 132" followed by the exclusions of 128, 131 and 137.
			return string.Format("{0}.flag_type < {1} AND {0}.flag_type <> {2} AND {0}.flag_type <> {3} AND {0}.flag_type <> {4} AND {0}.flag_type <> {5}", Alias, 256, 132, 128, 131, 137);
		}

		/// <summary>
		/// Informations d'un plan.
		/// </summary>
		internal class _InfoPlan
		{
			/// <summary>
			/// A combination of detail flags. Each flag other than Taille adds a key column, and
			/// Taille switches to one detail row per size.
			/// </summary>
			public ElementDeSaisie NiveauDetail;
			public string No_EntPlan = "";
			/// <summary>
			/// Either the SQL translation of the plan's XML filter, or "true" when that is empty.
			/// </summary>
			public string SQLFiltrer = "";
			public string No_Collection = "";
		}

		/// <summary>
		/// Quantité et prix d'achat d'une taille.
		/// </summary>
		public class NiveauTaille
		{
			public int Qte;
			/// <summary>
			/// Amount added to the price column, and summed across sizes when a plan has no size
			/// level.
			/// </summary>
			public decimal PA;
			public string No_LibTaille = "";
			/// <summary>
			/// Filled from No_LibTaille the first time a plan with a size level is processed.
			/// </summary>
			public string No_LibTailleMapp = "";
		}

		/// <summary>
		/// Type de mouvement.
		/// </summary>
		public enum TypeMouvement
		{
			/// <summary>
			/// Cde writes the remaining-order columns and skips the period check, Tra also requires
			/// a store-level plan, and Mvt writes the in-progress columns.
			/// </summary>
			Cde = 0,
			Mvt = 1,
			Tra = 2,
		}
	}
}
