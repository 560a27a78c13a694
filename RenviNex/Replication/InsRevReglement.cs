/*
 * Records a revision of one reglement row. It reads the live row and its currently linked
 * rev_reglement row, and writes an NF525 audit entry with both as tab-separated text. It then
 * queues child instructions that insert the new revision and relink the reglement row to it. When
 * the type is not Sql, the reads are skipped and only _ChangeNumeroKey runs before the children in
 * InsRev are written. Without a no_reglement field, the write throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using RepGestionSQL;
using logger;
using System.Xml.Serialization;
using TemplateObjet;
using RepCommon;

namespace RenviNex.Replication 
{
    public class InsRevReglement : InstructionIU, IInstructionCascade
    {
        [XmlArray("InsRev"), XmlArrayItem("InpRev")]
        public Instructions InsRev { get { return this._InsRev; }}
        protected Instructions _InsRev = new Instructions();
        public Boolean MAJUpdate = true;

        public InsRevReglement() : base(){}
        public InsRevReglement(Field Numero) : base("rev_reglement", new Field[] { Numero }) { }

        protected internal override String _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

		protected internal override void _WriteSql(Operation Operation, Double Version, NoReturns NoReturns)
		{
			this._InitEnvironement(Operation);
			ContexteMetier ctm = this.GetContexteMetier(Operation);

			NoReturn nr = new NoReturn(this, this.Table);
			if (this.TypeInstruction == RepCommon.TypeInstruction.Sql)
			{
				this.GetUpdateMagicField(Operation, false);
				String donneesavantrev = "";

				// The first query takes the currency name from monnaies as its seventh column. The
				// second reads the rev_reglement row joined through no_rev_reglement and takes its
				// stored libelledevise.
				String sqlitemavant = "SELECT v.no_reglement, v.libelle, v.libellecourt, v.type_reg, v.flag, v.no_monnaies, m.nom FROM reglement AS v "
					+ "LEFT JOIN monnaies as m USING(no_monnaies) WHERE ";
				String sqlitem = "SELECT v.no_reglement, v.libelle, v.libellecourt, v.type_reg, v.flag, v.no_monnaies, v.libelledevise FROM rev_reglement AS v "
						+ "LEFT JOIN reglement USING(no_rev_reglement) WHERE ";
				Field f = _Fields.ReturnObjectIfExists("no_reglement");
				ContexteMetier metier = GetContexteMetier(Operation);
				if (f == null)
				{
					throw new UEG_Exception(16777373, this.Table, "Impossible le numero du reglement");
				}
				sqlitemavant += String.Format("v.no_reglement = '{0}'", (f.Value ?? "").Replace("'", "''"));
				sqlitem += String.Format("v.no_reglement = '{0}'", (f.Value ?? "").Replace("'", "''"));

				//valeur avant rev
				CalculRev(metier, sqlitem, out donneesavantrev);

				string valeurapres = "";
				// The rev_reglement text goes to donneesavantrev and the live reglement text to
				// valeurapres. Only the live rows become new revisions.
				CreateRev(metier, CalculRev(metier, sqlitemavant, out valeurapres), "reglement");
				metier.Logs.NF525.Audit270_ModificationParametre("reglement", donneesavantrev, valeurapres,null);
			}
			else
			{
				this._ChangeNumeroKey();
			}
			// On a TLR daemon, an instruction already in Memoire queues a fresh copy keyed on its
			// first field through AddUpdate.
			if (this._Operation._Environment.Daemon.IsTLR && this.TypeInstruction == TypeInstruction.Memoire)
			{
				InsRevReglement ii = new InsRevReglement(this._Fields[0]);
				ii.NewIdReplicateur();
				AddUpdate(ii);
			}
			this.TypeInstruction = RepCommon.TypeInstruction.Memoire;
			if (this._InsRev.Count != 0)
			{
				foreach (Instruction inst in this._InsRev)
				{
					inst._WriteSql(Operation, Version, NoReturns);
				}
			}
			NoReturns.Add(nr);
		}

		/// <summary>
		/// Builds one Fields per result row. The first column keeps its reader name, then come
		/// libelle, libellecourt, type_reg and flag, with no_monnaies and libelledevise added only
		/// when they are not NULL. The values from libelle onward are joined, each followed by a
		/// tab, into the audit text; its MD5 goes into md5, and date_modif is set to now. With
		/// several rows, donnees keeps the last row's text; with none, it is the formatted empty
		/// string.
		/// </summary>
		private List<Fields> CalculRev(ContexteMetier ContexteMetier, string query, out string donnees)
		{
			List<Fields> listrev = new List<Fields>();
			string audit = "";
			ContexteMetier.SQLReader(query, (data) =>
				{

					Fields fields = new RenviNex.Replication.Fields();
					StringBuilder sb = new StringBuilder();
					int i = 0;
					fields.Add(new Field(data.DataReader.GetName(0), data.DataReader.GetInt64(i++)));
					fields.Add(new Field("libelle", data.DataReader.GetString(i++)));
					sb.Append(data.DataReader.GetString(i - 1) + "\t");
					fields.Add(new Field("libellecourt", data.DataReader.GetString(i++)));
					sb.Append(data.DataReader.GetString(i - 1) + "\t");
					fields.Add(new Field("type_reg", data.DataReader.GetString(i++)));
					sb.Append(data.DataReader.GetString(i - 1) + "\t");
					fields.Add(new Field("flag", data.DataReader.GetInt64(i++)));
					sb.Append(data.DataReader.GetString(i - 1) + "\t");
					if (!data.DataReader.IsDBNull(i++))
					{
						fields.Add(new Field("no_monnaies", data.DataReader.GetInt64(i - 1)));
						sb.Append(data.DataReader.GetString(i - 1) + "\t");
					}
					if (!data.DataReader.IsDBNull(i++))
					{
						fields.Add(new Field("libelledevise", data.DataReader.GetString(i - 1)));
						sb.Append(data.DataReader.GetString(i - 1) + "\t");
					}
					String date_modif = StringSQL.FormatSQLDateTime(DateTime.Now);
					fields.Add(new Field("date_modif", date_modif));
					audit = sb.ToString();
					fields.Add(new Field("md5", logger.Crypte.BaseMd5(audit)));
					listrev.Add(fields);
				});
			donnees = audit;
			donnees = StringAudit.FormatAuditNF(donnees);

			return listrev;
		}
		/// <summary>
		/// For each revision, adds an empty MagicField no_rev_&lt;table&gt; with a new magic ID and
		/// queues an insert into rev_&lt;table&gt;. It then queues an update of
		/// no_rev_&lt;table&gt; on the source row. For reglement the condition reads "no_reglement
		/// = {0} and (SELECT count(*) FROM rev_reglement as r WHERE r.no_rev_reglement =
		/// reglement.no_rev_reglement and date_modif &gt; '&lt;date_modif&gt;') = 0". The row is
		/// therefore relinked only if its current revision is not newer, and the {0} is left in the
		/// text.
		/// </summary>
		private void CreateRev(ContexteMetier ContexteMetier, List<Fields> listrev, string table)
		{

			foreach (var fields in listrev)
			{
				var md5 = fields.ReturnObject("md5").Value;
				String NoItem = fields.ReturnObject("no_" + table).Value;
				MagicField newf = new MagicField("no_rev_" + table);
				fields.Add(newf);
                _InsRev.Add(new InstructionInsert("rev_" + table, fields.ToArray()).NewIdReplicateur());
				var ins = new InsUpdateConditionMagic(table, new Field[]
						{
							newf
						}, String.Format("no_{0} = {1} and (SELECT count(*) FROM rev_" + table + " as r WHERE r.no_rev_" + table + " = {0}.no_rev_" + table + " and date_modif > '{2}') = 0", table, "{0}", fields.ReturnObject("date_modif").Value), new Field[]
						{
							new Field("no_" + table, NoItem),
						});
				ins.MAJUpdate = false;
				ins.NewIdReplicateur();
				_InsRev.Add(ins);
			}
		}
		#region IInstructionCascade Members

		public void StopCascade()
		{
			this.MAJUpdate = false;
		}

		public bool DoCascade()
		{
			return this.MAJUpdate;
		}

		public void SetReplicateurInstruction()
		{
			this.TypeInstruction = TypeInstruction.Memoire;
		}

		public Instruction GetInstruction()
		{
			return this;
		}
		#endregion
	}
}
