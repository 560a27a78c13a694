/*
 * Holds two update instructions. InsUpdateMagic updates one row found by its internal-number
 * column. The row is named either by a number string or by a magic id, which Post mode turns into
 * a number through the operation space's magic dictionary. In Replica mode it remaps keys, checks
 * that the row exists, may move the update to the row that already holds the unique values, and on
 * TLR daemons queues a follow-up update. InsUpdateConditionMagic updates every row that matches a
 * format-string condition, whose {n} slots are filled with remapped internal numbers from
 * INumbers. Both switch to Replica and add their NoReturn last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TemplateObjet;
using logger;
using RepCommon;

namespace RenviNex.Replication
{
	/// <summary>
	/// Lorsque le champ changé est une clé AOS le remplacement global ne fonctionne pas il faut utiliser l'update
	/// </summary>
	[Serializable]
	public class InsUpdateMagic : InstructionIU, IInstructionCascade
	{
		/// <summary>
		/// Critère de recherche pour l'update : 'no_interne = Numero'
		/// </summary>
		[XmlAttribute("Numero")]
		public string Numero
		{
			get { return _Numero; }
			set { _Numero = value; }
		}
		/// <summary>
		/// Value matched against the internal-number column in the WHERE clause. A null value, from
		/// the long? constructor, is formatted as an empty string.
		/// </summary>
		protected string _Numero = "";
		/// <summary>
		/// When non-zero, the target row is known only by this magic id until the Post-mode write
		/// replaces _Numero with the value from the magic dictionary.
		/// </summary>
		protected uint _NumeroMagic;
		[XmlAttribute("Magic")]
		public uint NumeroMagic
		{
			get { return _NumeroMagic; }
			set { _NumeroMagic = value; }
		}

		/// <summary>
		/// When false (see StopCascade), a Replica write on a TLR daemon queues no follow-up
		/// update.
		/// </summary>
		public bool MAJUpdate = true;

		public InsUpdateMagic()
		{
			Erreur = false;
		}

		public InsUpdateMagic(string table, Field[] fields, long? Numero)
			: base(table, fields)
		{
			_Numero = Numero==null?null:Numero.ToString();
			Erreur = false;
		}

		public InsUpdateMagic(string table, Field[] fields, string Numero)
			: base(table, fields)
		{
			_Numero = Numero;
			Erreur = false;
		}

		public InsUpdateMagic(string table, Fields fields, string Numero)
			: base(table, fields)
		{
			_Numero = Numero;
			Erreur = false;
		}

		public InsUpdateMagic(string table, Field[] fields, MagicNumber Numero)
			: base(table, fields)
		{
			_NumeroMagic = Numero.Magic;
			Erreur = false;
		}

		public InsUpdateMagic(string table, Fields fields, MagicNumber Numero)
			: base(table, fields)
		{
			_NumeroMagic = Numero.Magic;
			Erreur = false;
		}

		public InsUpdateMagic(string table, Field[] fields, MagicField Numero)
			: base(table, fields)
		{
			// The magic id is used only when it is non-zero and the field has no value yet. For
			// example, Magic 5 with Value "" is resolved later, while Value "12" sets _Numero to
			// "12".
			if (Numero.GetMagicNumber().Magic != 0 && Numero.Value == "")
				_NumeroMagic = Numero.GetMagicNumber().Magic;
			else
				_Numero = Numero.Value;
			Erreur = false;
		}

		public InsUpdateMagic(string table, Fields fields, MagicField Numero)
			: base(table, fields)
		{
			if (Numero.GetMagicNumber().Magic != 0 && Numero.Value == "")
				_NumeroMagic = Numero.GetMagicNumber().Magic;
			else
			{
				_Numero = Numero.Value;
				_NumeroMagic = 0;
			}
			Erreur = false;
		}


		/// <summary>
		/// Two instructions are equal when AutoObject.StaticCompareTo returns 0.
		/// </summary>
		public override bool CompareTo(Instruction Instr)
		{
			return AutoObject.StaticCompareTo(this, Instr) == 0;
		}

		/// <summary>
		/// Builds "UPDATE table SET a = …, b = … WHERE col = 'n'", with each field writing its own
		/// assignment through SafeValue. At least one field is needed, because the last two
		/// characters are always cut to drop the trailing ", ".
		/// </summary>
		protected internal override string _SqlQuery()
		{
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("UPDATE ");
			strBuilder.Append(_Table);
			strBuilder.Append(" SET ");
			foreach (Field field in _Fields)
			{
				field.SafeValue(strBuilder, _Operation._Environment, _Operation._SqlConnection);
				strBuilder.Append(", ");
			}
			strBuilder = strBuilder.Remove(strBuilder.Length - 2, 2);
			strBuilder.AppendFormat(" WHERE {0} = '{1}'", _ChampInterne, _Numero == null ? null : _Numero.Replace("'", "''"));
			return strBuilder.ToString();
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			NoReturn NoRetour = new NoReturn(this, _Table);
			if (TypeInstruction == TypeInstruction.Replica)
			{
				// The target number is added as a field so that _ChangeNumeroKey remaps it with
				// the other keys. The remapped value is then read back as the target.
				this.Fields.Add(new Field(ChampInterne(), _Numero));
				_ChangeNumeroKey();
				_Numero = this.Fields.ValeurChamp(ChampInterne());
				// If the target row is missing, nothing is updated. Error 33554547 is logged as an
				// error when _ErreurStop is set and as a warning otherwise.
				if (_Exist(_Numero))
				{
					if (!_ExistChampUnique(true))
					{
						_Execute();
					}
					else
					{
						// _ReturnChampUnique gives the internal number of the row that already
						// holds the unique values. If it is the target row, the update runs as is.
						// Otherwise the mapping is recorded, the number is swapped, and the update
						// is sent to that row. For example, target 120 with unique holder 45
						// becomes WHERE col = '45'.
						string UnChamp = _ReturnChampUnique();
						string NoInterne = _Numero;
						if (UnChamp == NoInterne)
						{
							_Execute();
						}
						else
						{
							_GestionMappage(NoInterne, UnChamp);
							_WarpNoInterne(NoInterne, UnChamp);
							_Fields.Add(new Field(_ChampInterne, UnChamp));
							_Numero = UnChamp;
							_Execute();
						}
					}

					// The follow-up update copies every field that is not a UField and is not the
					// internal number, and uses the same DNRAM and a new replicator id. Nothing is
					// queued when no such field remains.
					if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
					{
						Fields leTrigger = new Fields();
						foreach (Field f in Fields)
						{
							if (!(f is UField) && f.Champ != _ChampInterne)
							{
								leTrigger.Add(f);
							}
						}
						if (leTrigger.Count > 0)
						{
							InsUpdateMagic InstUpd = new InsUpdateMagic(_Table, leTrigger, _Numero);
							InstUpd.DNRAM = DNRAM;
							InstUpd.NewIdReplicateur();
							AddUpdate(InstUpd);
						}
					}
				}
				else
				{
					if (_ErreurStop)
						_Operation._OperationProgressTraitment.Logs.Error(new UEG_Exception(33554547,
							_Fields.ValeurChamp(_ChampInterne), _Table));
					else
						_Operation._OperationProgressTraitment.Logs.Warning(new UEG_Exception(33554547,
							_Fields.ValeurChamp(_ChampInterne), _Table));
				}
			}
			else
			{
				// Post mode: magic fields are resolved first. A non-zero magic id missing from the
				// dictionary throws 0x100009D. Convert.ToInt64 needs a numeric _Numero, and a null
				// _Numero gives 0.
				GetUpdateMagicField(Operation, false, null);
				if (_NumeroMagic != 0)
				{
					if (Operation._EspaceOperation._DicMagic.ContainsKey(_NumeroMagic))
						_Numero = Operation._EspaceOperation._DicMagic[_NumeroMagic].Valeur;
					else
						throw new UEG_Exception(0x100009D, Table, ChampInterne());
				}
				NoRetour.No_Interne = Convert.ToInt64(_Numero);
				_Execute();
			}
			// Set before the children are written, so a second write takes the Replica branch.
			TypeInstruction = TypeInstruction.Replica;
			if (Instructions.Count != 0)
				foreach (Instruction instruction in Instructions)
				{
					instruction._WriteSql(Operation, Version, NoReturns);
				}
			NoReturns.Add(NoRetour);
		}

		/// <summary>
		/// Turns off the TLR follow-up update for this instruction.
		/// </summary>
		public void StopCascade()
		{
			MAJUpdate = false;
		}

		public bool DoCascade()
		{
			return MAJUpdate;
		}

		public void SetReplicateurInstruction()
		{
			TypeInstruction = TypeInstruction.Replica;
		}

		public Instruction GetInstruction()
		{
			return this;
		}
	}

	/// <summary>
	/// Instruction permettant de modifier un certain nombre de tuple en fonction d'une condition.
	/// </summary>
	[Serializable]
	public class InsUpdateConditionMagic : InstructionUpdate
	{
		/// <summary>
		/// _Condition is a composite format string, and _INumbers supply its {0}, {1}… values.
		/// _IMappedNo holds those values after remapping. It is not serialized and is rebuilt on
		/// each write.
		/// </summary>
		protected string		_Condition		= "";
		protected Field[]		_INumbers		= new Field[0];
		[NonSerialized]
		[XmlIgnore]
		protected string[]		_IMappedNo		= new string[0];

		public string Condition
		{
			get { return _Condition; }
			set { _Condition = value; }
		}
		public Field[] INumbers
		{
			get { return _INumbers; }
			set { _INumbers = value; }
		}

		public InsUpdateConditionMagic()
		{
		}

		public InsUpdateConditionMagic(string table, Field[] modifs)
			: base(table, modifs, "")
		{
		}

		public InsUpdateConditionMagic(string table, Field[] modifs, string condition)
			: base(table, modifs, "")
		{
			_Condition = condition;
		}

		public InsUpdateConditionMagic(string table, Field[] modifs, string condition, Field[] No_Internes)
			: base(table, modifs, "")
		{
			_Condition = condition;
			_INumbers = No_Internes;
		}

		public InsUpdateConditionMagic(bool ErrSiPasDeTupleTrouve)
		{
			Erreur = ErrSiPasDeTupleTrouve;
		}

		public InsUpdateConditionMagic(string table, Field[] modifs, bool ErrSiPasDeTupleTrouve)
			: this(table, modifs)
		{
			Erreur = ErrSiPasDeTupleTrouve;
		}

		public InsUpdateConditionMagic(string table, Field[] modifs, string condition, bool ErrSiPasDeTupleTrouve)
			: this(table, modifs, condition)
		{
			Erreur = ErrSiPasDeTupleTrouve;
		}

		public InsUpdateConditionMagic(string table, Field[] modifs, string condition, Field[] No_Internes, bool ErrSiPasDeTupleTrouve)
			: this(table, modifs, condition, No_Internes)
		{
			Erreur = ErrSiPasDeTupleTrouve;
		}


		public override bool CompareTo(Instruction Instr)
		{
			return TemplateObjet.AutoObject.StaticCompareTo(this, Instr) == 0;
		}

		protected internal override string _SqlQuery()
		{

			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("UPDATE ");
			strBuilder.Append(_Table);
			strBuilder.Append(" SET ");
			foreach (Field field in _Fields)
			{
				field.SafeValue(strBuilder, _Operation._Environment, _Operation._SqlConnection);
				strBuilder.Append(", ");
			}
			strBuilder =  strBuilder.Remove(strBuilder.Length - 2, 2);
			strBuilder.AppendFormat(" WHERE ");
			// Fills the condition with the mapped numbers. For example, "no_article = '{0}'" with
			// "42" gives "no_article = '42'". A slot index past the array length throws
			// FormatException.
			strBuilder.AppendFormat(_Condition, _IMappedNo);
			return strBuilder.ToString();
		}

		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);

			if (TypeInstruction == TypeInstruction.Post)
			{
				GetUpdateMagicField(Operation, false, null);
			}
			// With no condition, the default is "<internal column> = '{0}'", filled from this
			// instruction's own internal-number field.
			if (_Condition == "")
			{
				_Condition = string.Format("{0} = {1}", ChampInterne(), "'{0}'");
				_INumbers = new Field[] { new Field(ChampInterne(),_Fields.ValeurChamp(ChampInterne())) };
			}

			NoReturn NoRetour = new NoReturn(this, _Table);

			_ChangeNumeroKey();
			int i = 0;
			_IMappedNo = new string[_INumbers.Length];
			foreach (Field f in _INumbers)
			{
				// The table name is the field name without its first three characters, so
				// "no_magasin" gives "magasin". Each mapped value is written back into its field,
				// so the follow-up copy carries numbers that are already mapped.
				string NomTable		= f.Champ.Substring(3);
				_IMappedNo[i]		= _ReturnRNoInterne(f.Champ, f.Value, NomTable);
				f.Value				= _IMappedNo[i];
				i++;
			}

			_Execute();
			// TypeInstruction is tested before it is set to Replica below, so only an instruction
			// that arrived in Replica mode queues the follow-up. The follow-up uses the same
			// condition, numbers and Erreur flag.
			if (TypeInstruction == TypeInstruction.Replica && _Operation._Environment.Daemon.IsTLR && MAJUpdate)
			{
				Fields Modifs = new Fields();
				foreach (Field f in Fields)
				{
					if (!(f is UField) && f.Champ != _ChampInterne)
					{
						Modifs.Add(f);
					}
				}
				if (Modifs.Count > 0)
				{
					InsUpdateConditionMagic InstUpd = new InsUpdateConditionMagic(_Table, Modifs.ToArray(), _Condition, _INumbers, this.Erreur);
					InstUpd.DNRAM = DNRAM;
					this.AddUpdate(InstUpd);
				}
			}
			TypeInstruction = TypeInstruction.Replica;
			NoReturns.Add(NoRetour);
		}
	}
}
