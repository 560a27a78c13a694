/*
 * Stores a Polaris update request, an XML ParamMajPolaris, as the POLARIS_UPDATE row of
 * internaldatas. A write updates the existing row or inserts one, unless the update currently
 * recorded in internal data was asked for later than this request. On a TLR daemon, a requested
 * version above the running product version also plans the update after the row is written.
 */
using System;
using RepGestionSQL;
using logger;
using System.IO;
using LoadResources;
using System.Xml.Serialization;
using RepCommon;
using static RenviNex.ReplicationDaemon;
using TemplateObjet;

namespace RenviNex.Replication
{
	public class InstUpdatePolaris : InstructionInsert
	{
		public String _MajArgs;
		public InstUpdatePolaris()
			: base() { }
		public InstUpdatePolaris(String MajData) : base("internaldatas", new Field[] {
				new Field("data_name", "POLARIS_UPDATE"),
				new Field("data_value", MajData)
			})
		{
			this._MajArgs = MajData;
		}
		//Cette méthode dépend fortement de la méthode SqlQuery.
		//La personne voulant modifier celles-ci devra le faire dans les deux cas.
		public virtual String SqlQueryUpdate(String Numero)
		{
			String Values = "";
			foreach (Field f in this._Fields)
			{
				Values += f.Champ + " = " + f.SafeValue(this._Operation._Environment, this._Operation._SqlConnection, false) + ", ";
			}
			Values = Values.TrimEnd(new char[] { ',', ' ' });
			return String.Format("UPDATE {0} SET {3} WHERE {1} = '{2}'",
							this._Table, this._ChampInterne, (Numero ?? "").Replace("'", "''"), Values);
		}
		protected internal override void _WriteSql(Operation Operation, double Ver, NoReturns NoReturns)
		{
			this._InitEnvironement(Operation);

			bool need = false;
			ParamMajPolaris prmajpol = SerializableXml<ParamMajPolaris>.LoadFromXML(this._MajArgs);
			DateTime dt = prmajpol.DateAsked;

			String tval = this._Operation._Environment.Daemon.SqlPool.GetInternalDataValue(this._Operation._OperationProgressTraitment, this._Operation._SqlConnection, SqlConnectionsPool.InternalDataTypes.PolarisCurentUpdateQuery, "");
			if (tval != "")
			{
				ParamMajPolaris pms = SerializableXml<ParamMajPolaris>.LoadFromXML(tval);
				// A recorded request with a later DateAsked wins, and this one is dropped with no
				// write. A recorded DateAsked of DateTime.MaxValue never blocks.
				if (pms.DateAsked > dt && pms.DateAsked != DateTime.MaxValue)
				{
					return;
				}
			}

			Version v = this.GetVersion(prmajpol.VersionWanted);
			if (this._Operation._Environment.Daemon.IsTLR && v > LoadPack.ProductVersion)
			{
				need = true;
			}

			// MAJ polaris local en cours non executée.
			bool exist = false;
			SQLDirectReader sqldr = new SQLDirectReader(this._Operation._SqlConnection, "SELECT data_value FROM internaldatas WHERE data_name = 'POLARIS_UPDATE'");
			sqldr.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				if (SqlDataResult.DataReader.Read())
				{
					exist = true;
				}
			};
			sqldr.Execute(this._Operation._OperationProgressTraitment);

			if (!exist)
			{
				this._Execute();
			}
			else
			{
				// An existing POLARIS_UPDATE row is rewritten through SqlQueryUpdate, keyed on
				// this instruction's unique field, instead of a second row being inserted.
				this._Execute(this.SqlQueryUpdate(this._ReturnChampUnique()));
			}
			if (need)
			{
				this._Operation._Environment.Daemon.PlanUpdate(prmajpol, this._Operation._OperationProgressTraitment); //lance le script av la maj si la version est supérieure
			}
		}

		protected virtual void AvantCreation()
		{
		}
		/// <summary>
		/// Returns null when the file name gives no parsable version, including names shorter than
		/// the polaris_ prefix.
		/// </summary>
		public Version GetVersion(String File)
		{
			try
			{
				return Version.Parse(GrabVersion(File));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Keeps the part of the file name after the polaris_ prefix and strips .zip and .acl, so
		/// polaris_5.2.1.zip gives 5.2.1. The prefix itself is not checked.
		/// </summary>
		public static String GrabVersion(String FileName)
		{
			FileInfo file = new FileInfo(FileName);
			return file.Name.Substring("polaris_".Length) // polaris_ pour toutes les versions
							.Replace(".zip", "") // donc coté poste on obtient polaris_$v$.zip
							.Replace(".acl", ""); //et coté serveur polaris_$v$.acl
		}
	}
}
