namespace RenviNex.Replication
{
	using System;
	using System.Data;
	using System.ComponentModel;
	using System.Collections.Generic;

	using logger;
	using RepGestionSQL;
	using RepCommon;

	/// <summary>
	/// Description résumée de InstGeneralResync.
	/// </summary>
	public class InstGeneralResync : InstructionInsert
	{
		[DefaultValue(false)]
		public bool DoSync = false;

		/// <summary>
		/// Constructeur.
		/// </summary>
		public InstGeneralResync()
			:base()
		{
			// The constructor taking a flag chains here, so the table is always rep_sync.
			_Table = "rep_sync";
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="DoSync">Demande de synchronisation des autres réplicateurs.</param>
		public InstGeneralResync(bool DoSync)
			: this()
		{
			this.DoSync = DoSync;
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

			#region Suppression

			// Every row of rep_sync is deleted whether or not DoSync is set, so afterwards the
			// table holds only the requests inserted below, or nothing.
			IDbCommand Command = _Operation._SqlConnection.CreateCommand();
			Command.CommandText = "DELETE FROM rep_sync";
			Command.ExecuteNonQuery();

			#endregion
			
			#region Synchronisation
			
			// Demande de synchronisation des autres réplicateurs
			if(this.DoSync)
			{
				// Récupération des réplicateurs actifs
				List<string> LReplicateur = new List<string>();
				
				IDbCommand CommandSql = _Operation._SqlConnection.CreateCommand();
				// Only replicators with quarantaine = 0 receive a synchronisation request.
				CommandSql.CommandText = "SELECT no_rep_replicateur FROM rep_replicateur AS r WHERE r.quarantaine = 0";
				
				IDataReader Data = null;
				
				// The ids are read in full and the reader is closed before any insert, so no other
				// command runs on the connection while the reader is open.
				Data = new DataZalvaren(CommandSql.ExecuteReader());
				
				try
				{
					while (Data.Read())
					{
						LReplicateur.Add(Data.GetString(0));
					}
				}
				finally
				{
					Data.Close();
				}

				// Insertion des demandes de synchronisation
				foreach (string NoReplicateur in LReplicateur)
				{
					IDbCommand CommandInsert = _Operation._SqlConnection.CreateCommand();
					// {1} is used twice, so date_request and date_modif get the same UTC
					// timestamp. The state is stored as the integer value of Wait, and each row
					// gets its own number from CalNoInterne.
					CommandInsert.CommandText = String.Format("INSERT INTO rep_sync (no_rep_replicateur, date_request, date_modif, state, no_rep_sync) VALUES ('{0}', '{1}', '{1}', '{2}', '{3}')"
					                                          , NoReplicateur, StringSQL.FormatSQLDate(DateTime.Now.ToUniversalTime()), Convert.ToString(Convert.ToInt32(RepSyncStates.Wait)), CalNoInterne());
					CommandInsert.ExecuteNonQuery();
				}
			}
			
			#endregion
			
			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(Return);
		}
	}
}
