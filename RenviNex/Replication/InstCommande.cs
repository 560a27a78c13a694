namespace RenviNex.Replication
{
	using System;

	using RepCommon;
	using logger;
	using RepGestionSQL;
	using TemplateObjet;
	using System.Xml.Serialization;


	/// <summary>
	/// Description résumée de InstCommande.
	/// </summary>
	public class InstCommande : InstructionIU
	{
		/// <summary>
		/// Commande Sql à éxécuter. [Code de commande]
		/// </summary>
		[XmlAttribute("ComSQL")]
		public string CommandeSQL
		{
			get { return _CommandeSQL; }
			set { _CommandeSQL = value; }
		}
		private string _CommandeSQL = "";

		/// <summary>
		/// Numéro interne du contexte client.
		/// </summary>
		[XmlAttribute("No")]
		public string No_Interne
		{
			get { return _No_Interne; }
			set { _No_Interne = value; }
		}
		private string _No_Interne = "";

		/// <summary>
		/// Constructeur.
		/// </summary>
		public InstCommande()
		{
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="Table">Table Sql de l'instruction.</param>
		/// <param name="CommandeSQL">Commande Sql à executer.</param>
		public InstCommande(string Table, string CommandeSQL)
		{
			this._Table = Table;
			this._CommandeSQL = CommandeSQL;
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="Table">Table Sql de l'instruction.</param>
		/// <param name="CommandeSQL">Commande Sql à executer.</param>
		/// <param name="No_Interne">Numéro interne du contexte client.</param>
		public InstCommande(string Table, string CommandeSQL, string No_Interne)
			: this(Table, CommandeSQL)
		{
			this._No_Interne = No_Interne;
		}

		/// <summary>
		/// Retourne la requête Sql de l'instruction.
		/// </summary>
		/// <returns>Requête Sql.</returns>
		protected internal override string _SqlQuery()
		{
			// CommandeSQL is a composite format string whose {0} receives the value of the
			// ChampInterne() field. Literal braces in the SQL must be doubled, or string.Format
			// throws FormatException.
			return string.Format(CommandeSQL, this.Fields.ValeurChamp(ChampInterne()));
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

			// The internal number becomes a field only when set, so that _SqlQuery can read it.
			// When it is empty, no field is added.
			if (_No_Interne != "")
			{
				Fields.Add(new Field(ChampInterne(), _No_Interne));
			}

			// Changement éventuelle des clefs temporaires en clefs définitives
			_ChangeNumeroKey();
			
			_Execute();
			
			// Switched to Replica after this instruction runs and before its children are written.
			TypeInstruction = TypeInstruction.Replica;
			
			if (this.Instructions.Count != 0)
			{
				foreach (object Instruction in Instructions)
				{
					((Instruction)Instruction)._WriteSql(Operation, Version, NoReturns);
				}
			}
			
			// Added only after the child instructions are written, so anything they add to
			// NoReturns comes before this entry.
			NoReturns.Add(Return);
		}
	}
}
