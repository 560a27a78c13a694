/*
 * Gathers internal numbers returned by executed instructions, keeping at most one per table, plus
 * magic-number results as IDRetour entries. ListReturn is the serialized store, and _DicReturn is
 * a lowercase table index over it. ControlTable rebuilds that index before each lookup when the
 * two disagree, as they do after XML loading fills only the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Filters;
using TemplateObjet;

namespace RenviNex.Replication
{
	[Serializable]
	public class NoReturns : SerializableXml<NoReturns>
    {
        [XmlIgnore]
        internal int _NbModifs = 0;

        [XmlArray("lm")]
        [XmlArrayItem("r")]
        public List<IDRetour> ListMagic
        {
            get
            {
                return _ListMagic;
            }
        }

		public List<NoReturn> ListReturn
		{
			get
			{
				return _ListReturn;
			}
		}

        [XmlIgnore]
        public int NbModifs
        {
            get
            {
                return _NbModifs;
            }
        }

        private List<IDRetour> _ListMagic = new List<IDRetour>();
        private List<NoReturn> _ListReturn = new List<NoReturn>();

        [XmlIgnore]
        private Dictionary<string, List<NoReturn>> _DicReturn = new Dictionary<string, List<NoReturn>>();

        public class IDRetour
        {
            [XmlElement("d")]
            public uint IDMagic;

            [XmlElement("v")]
            public string Valeur;

            /// <summary>
            /// With DefaultValue true, the serializer leaves out the i element when the flag is
            /// true, and a missing element keeps the initializer's true.
            /// </summary>
            [DefaultValue(true)]
            [XmlElement("i")]
            public bool IsInt64 = true;

            public IDRetour()
            {
            }

            public IDRetour(uint IDMagic, string Valeur, bool IsInt64)
            {
                this.IDMagic = IDMagic;
                this.Valeur = Valeur;
                this.IsInt64 = IsInt64;
            }
        }

        public NoReturns()
		{
		}

		/// <summary>
		/// Because Add keeps one entry per table, the table count equals the entry count in normal
		/// use. A mismatch means the list was filled elsewhere, and the index is rebuilt from it.
		/// </summary>
		private void ControlTable()
		{
			if (_DicReturn.Count != _ListReturn.Count)
			{
				_DicReturn.Clear();
				foreach (NoReturn ret in _ListReturn)
				{
					if (!_DicReturn.ContainsKey(ret.NomTable))
					{
                        _DicReturn.Add(ret.NomTable, new List<NoReturn>());
					}
					_DicReturn[ret.NomTable].Add(ret);
				}
			}
		}

        /// <summary>
        /// Table names are trimmed and lowercased, so " Article " finds an entry stored as
        /// "article". A table whose entry number is 42 gives "42", and an unknown table gives "".
        /// </summary>
        public string ReturnNo_Interne(string Table)
        {
            ControlTable();
            Table = Table.Trim().ToLower();
            if (_DicReturn.ContainsKey(Table))
            {
                return _DicReturn[Table][0].No_Interne.ToString();
            }

            return "";
        }

		public NoReturn ReturnNoReturn(string Table)
		{
			ControlTable();
			Table = Table.Trim().ToLower();
			if (_DicReturn.ContainsKey(Table))
			{
				return _DicReturn[Table][0];
			}
			return null;
		}

		/// <summary>
		/// Entries with number 0 are ignored, and a table that already has an entry keeps its first
		/// one. Any exception during insertion, such as a null table name, is swallowed.
		/// </summary>
		public void Add(NoReturn NoReturn)
		{
			if (NoReturn.No_Interne != 0)
			{
				try
				{
					if (!_DicReturn.ContainsKey(NoReturn.NomTable))
					{
                        _DicReturn.Add(NoReturn.NomTable, new List<NoReturn>());
					}

					if (_DicReturn[NoReturn.NomTable].Count < 1)
					{
						_DicReturn[NoReturn.NomTable].Add(NoReturn);
						ListReturn.Add(NoReturn);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Each return goes through the single-entry Add and its rules, while every magic entry is
		/// appended without checks, duplicates included.
		/// </summary>
		public void Add(NoReturns NoReturns)
		{
			if (NoReturns != null)
			{
				foreach (NoReturn ret in NoReturns._ListReturn)
				{
					Add(ret);
				}

                _ListMagic.AddRange(NoReturns.ListMagic);
            }
        }
	}
}
