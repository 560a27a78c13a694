/*
 * Inserts a store after checking the licence. A code_magasin of 0 is refused with 16777239 when
 * the licence allows only one store. For a non-zero code, the insert is refused with 16777238 once
 * the active stores reach the licensed count. Active stores have a non-zero code and are either
 * not in quarantine or quarantined for less than a day since their last change. A given code_depot
 * is remapped to a local store number before the base insert runs.
 */
using System;
using System.Data;
using logger;

namespace RenviNex.Replication
{
	public class InstInsertMagasin: InsInsertMagic
	{
		public InstInsertMagasin()
		{
		}

		public InstInsertMagasin(Field[] fields)
			: base("magasin", fields)
		{
		}

		public InstInsertMagasin(Fields fields)
			: base("magasin", fields)
		{
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			int NbMagasins = Operation._Environment.Daemon.Licence.Magasins;
			// Convert.ToInt32 turns a null code into 0 and throws on text that is not numeric.
			int NoCentrale = Convert.ToInt32(Fields.ValeurChamp("code_magasin"));
			if (NbMagasins == 1 && NoCentrale == 0)
					throw new UEG_Exception(16777239);

			if (NoCentrale != 0 )
			{
				IDbCommand commande = _Operation._SqlConnection.CreateCommand();
				// For example, with a licence of 3, two active stores plus one quarantined two
				// hours ago count as 3, so the insert is refused. After one day the quarantined
				// store no longer counts.
				commande.CommandText = "SELECT count(*) FROM magasin WHERE code_magasin != 0 and (quarantaine = 0 or (quarantaine = 1 and (t_lastmodif + interval '1 day') >  now()))";
				if (Convert.ToInt32(commande.ExecuteScalar()) >= NbMagasins)
					throw new UEG_Exception(16777238);
			}

			string NoDepot = Fields.ValeurChampNull("code_depot");
			// "%nil%" is treated like no depot. Otherwise the depot's store number is mapped to
			// the local internal number.
			if (NoDepot != null && NoDepot != "%nil%")
			{
				string No_Interne = _ReturnRNoInterne("no_magasin", NoDepot, "magasin");
				this.Fields.Add(new Field("code_depot", No_Interne));
			}
			base._WriteSql(Operation, Version, NoReturns);
		}
	}
}
