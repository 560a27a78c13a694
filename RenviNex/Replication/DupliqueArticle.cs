/*
 * Builds an "article" instruction keyed by a no_critmod value. When it runs in Post mode and
 * either the GenerationAllArticle or the GenerationAllPrix local flag is set, it looks for every
 * store/size pair that has no article for that no_critmod. It then queues one InstArticle child
 * for each pair. The children are written next, and then the instruction switches to Replica and
 * adds its NoReturn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using logger;
using TemplateObjet;
using RepCommon;

namespace RenviNex.Replication
{
	public class DupliqueArticle : InstInsToUpdate
	{
		/// <summary>
		/// One store/size pair with no article, read from the query. All pairs are collected before
		/// any child instruction is built.
		/// </summary>
		private class _Article
		{
			public string No_Magasin	= "";
			public string No_Libtaille	= "";
		}
		
		public DupliqueArticle()
		{
		}

		public DupliqueArticle(string No_CritMod)
			: base("article", new Field[] { new Field("no_critmod", No_CritMod) })
		{
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			NoReturn NoRetour = new NoReturn(this, _Table);
			if (TypeInstruction == TypeInstruction.Replica)
			{
				_ChangeNumeroKey();
			}

			string strSql		= "";
			IDbCommand command	= null;
			string NoCritMod	= _Fields.ValeurChamp("no_critmod");
			if (TypeInstruction == TypeInstruction.Post)
			{
				if (Operation._Environment.UserParams.LocalComportement.GenerationAllArticle
					||Operation._Environment.UserParams.LocalComportement.GenerationAllPrix)
				{
					///Générer les article manquant.
					List<_Article>	liste	= new List<_Article>();
					IDataReader rdr			= null;
					// Pairs every magasin row with each size already used by an article of this
					// no_critmod and keeps only the pairs with no such article. For example, if
					// sizes S and M exist only in store 1, the query returns (2,S) and (2,M) for
					// store 2. Single quotes in no_critmod are doubled.
					strSql					= string.Format(
						@"SELECT m.no_magasin, lt.no_libtaille, a.no_article 
							FROM magasin AS m LEFT JOIN libtaille AS lt 
								ON(lt.no_libtaille IN(SELECT DISTINCT a1.no_libtaille FROM article AS a1 WHERE a1.no_critmod = '{0}')) 
								LEFT JOIN article AS a ON(a.no_magasin = m.no_magasin AND a.no_critmod = '{0}'  and lt.no_libtaille = a.no_libtaille) 
							WHERE a.no_article IS NULL",//Si a.no_article n'est pas nil alors il s'agit d'un complet
						NoCritMod == null ? null : NoCritMod.Replace("'", "''"));
					command					= _Operation._SqlConnection.CreateCommand();
					command.CommandText		= strSql;
					rdr						= null;
					// Rows are copied into the list and the reader is closed in finally, before
					// any child instruction is built or written.
					try
					{
						rdr = new DataZalvaren(command.ExecuteReader());
						while (rdr.Read())
						{
							_Article artmag		= new _Article();
							artmag.No_Magasin	= rdr.GetString(0);
							artmag.No_Libtaille = rdr.GetString(1);
							liste.Add(artmag);
						}
					}
					finally
					{
						if (rdr != null)
							rdr.Close();
						rdr = null;
					}
					foreach (_Article artmag in liste)
					{
						// Skips pairs whose size is null or empty. The LEFT JOIN on libtaille
						// yields these for stores when no size matches.
						if (artmag.No_Libtaille!=null && artmag.No_Libtaille!="")
						{
							InstArticle instArt	= new InstArticle(NoCritMod, artmag.No_Magasin, artmag.No_Libtaille);
							// Each generated child gets a new replicator id and has its own
							// GenerationArticle flag turned off.
							instArt.NewIdReplicateur();
							instArt.GenerationArticle = false;
							Instructions.Add(instArt);
						}
					}
				}
			}
			// Children, including the generated ones, add their NoReturns before this
			// instruction's own NoReturn is added at the end.
			if (Instructions.Count != 0)
				foreach (Instruction instruction in Instructions)
				{
					instruction._WriteSql(Operation, Version, NoReturns);
				}
			// After the first write the instruction is in Replica mode, so writing it again skips
			// the generation step.
			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(NoRetour);
		}
	}
}
