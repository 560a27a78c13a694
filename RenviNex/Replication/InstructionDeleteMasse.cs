/*
 * Builds and runs a bulk DELETE on one table. Rows are chosen either by an IN list built from the
 * mapped internal numbers in _ListNo, or by a caller-supplied format condition. That condition's
 * placeholders receive the same IN list and the mapped values of the extra INumbers fields.
 * _WriteSql fills _IMappedNo before it executes, which the condition path of _SqlQuery depends on.
 * After that, child instructions are written and a NoReturn is recorded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using TemplateObjet;
using RepCommon;

namespace RenviNex.Replication
{
	/// <summary>
	/// Description résumée de InstructionDelete.
	/// </summary>
	[Serializable]
	public class InstructionDeleteMasse : InstructionIU
	{


		/// <summary>
		/// Numéro interne a supprimer en Masse.
		/// </summary>
		public string Condition
		{
			get
			{
				return this._Condition;
			}
			set
			{
				this._Condition=value;
			}
		}

		/// <summary>
		/// Liste des numero interne a supprimer en masse.
		/// </summary>
		public Field[] INumbers
		{
			get 
			{ 
				return _INumbers;
			}
			set
			{
				_INumbers=value;
			}
		}
	

		/// <summary>
		/// Liste des Numero interne à supprimer en masse. 
		/// </summary>
		public List<string> ListNo
		{
			get
			{
				return this._ListNo;
			}
			set
			{
				this._ListNo=value;
			}
		}


		protected string _Condition="";
		protected Field[] _INumbers=new Field[]{};
		[NonSerialized][XmlIgnore]
		protected string[] _IMappedNo=new string[]{};
		public bool MAJUpdate = true;
       
        protected List<string> _ListNo = new List<string>();
		public InstructionDeleteMasse(){}

		public InstructionDeleteMasse(string table, List<string> Numeros):base(table,new Fields())
		{
            _ListNo.AddRange(Numeros);
		}
        public InstructionDeleteMasse(string table, List<string> Numeros, string Condition, Field[] no_internes)
            : base(table, new Fields())
        {
            _ListNo.AddRange(Numeros);
            this._Condition = Condition;
            this._INumbers = no_internes;
        }

		public override bool CompareTo(Instruction Instr)
		{
			return AutoObject.StaticCompareTo(this,Instr)==0;
		}

		protected internal override string _SqlQuery()
		{
			StringBuilder b=new StringBuilder();
			b.Append("DELETE FROM ");
			b.Append(_Table);
			// With no condition, the statement has the form DELETE FROM table WHERE
			// internal-column IN(mapped list).
			if (_Condition=="")
			{
				 b.AppendFormat(" WHERE {0} IN({1})",this._ChampInterne,RepCommon.StringSQL.
                    GenerationIN(this.TraitementMasseMappage(this._ListNo)));
			}
			else
			{
                b.Append(" WHERE ");
				// The condition is a format string: {0} receives the IN list and {1}, {2}, and so
				// on receive the mapped INumbers values in array order, e.g. "x IN({0}) AND y =
				// {1}". _IMappedNo is excluded from serialization, so it only holds values once
				// _WriteSql has run.
				b.AppendFormat(this._Condition,this._IMappedNo);
			}

			return b.ToString();
		}

		protected internal override void _WriteSql(Operation Operation,double Version, NoReturns NoReturns)
		{
			//Environnement
			_ErreurSiPasDeModif=false;
			_InitEnvironement(Operation);
			NoReturn noReturn=new NoReturn(this,_Table);

			//Generation du mapping
			//------------------------------------------------
            _ChangeNumeroKey();
			int i=1;
			// The array has one extra slot because index 0 holds the IN list, and the INumbers
			// values start at index 1.
			_IMappedNo = new string[this._INumbers.Length + 1];
            _IMappedNo[0] = RepCommon.StringSQL.GenerationIN(this.TraitementMasseMappage(this._ListNo));

			foreach (Field f in _INumbers)
			{
				// Drops the first three characters of the field name to get the name passed to
				// _ReturnRNoInterne. A field name shorter than three characters throws.
				string nomchamp=f.Champ.Substring(3);
				_IMappedNo[i]=_ReturnRNoInterne(f.Champ,f.Value,nomchamp,null);
				// The field's own value is overwritten with its mapped number, so INumbers holds
				// mapped values after this call.
				f.Value=_IMappedNo[i];
				++i;
			}
			
			if (TypeInstruction==TypeInstruction.Complement)
			{
				this._Execute();
			}
			else
			{
				this._Execute();
			}
            this.TypeInstruction = RepCommon.TypeInstruction.Complement;
			
			//Ecriture Sql aux enfants
			if (Instructions.Count!=0)
			{
				foreach (Instruction inst in Instructions)
				{
					inst._WriteSql(Operation,Version,NoReturns);
				}
			}
			// The NoReturn is added only after every child instruction has been written.
			NoReturns.Add(noReturn);
		}
	}
}
