/*
 * Holds an ordered list of lowercased strings that together form a key, with an optional
 * constraint text, and orders such keys first by item count, then item by item. Add keeps a side
 * table from each value to its position, so adding a value already present rewrites that slot
 * instead of appending. The CollectionBase hooks reject every non-string item. Cles is a plain
 * typed list of these keys.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using TemplateObjet;

namespace RenviNex.Replication
{
    /// <summary>
    /// Items are reached through the inherited List, so Contains and IndexOf compare exact text;
    /// pass lowercase values to match what the constructors stored.
    /// </summary>
    public class Cle : CollectionBase, IAutoObject, ICloneable, IComparable
    {
        public string Contrainte
        {
            get
            {
                return _Contrainte;
            }
            set
            {
                _Contrainte = value;
            }
        }

        /// <summary>
        /// Maps a value to the index Add gave it. It is excluded from serialization, starts empty
        /// on every new instance and is filled only by Add.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private Hashtable _ListeH = new Hashtable();
        private string _Contrainte = "";

        public Cle()
        {
        }

        /// <summary>
        /// Each item is lowercased and appended straight to List, bypassing Add and its position
        /// table.
        /// </summary>
        public Cle(string[] donnee, string Contrainte)
        {
            _Contrainte = Contrainte;
            foreach (string don in donnee)
            {
                List.Add(don.ToLower());
            }
        }

        /// <summary>
        /// Goes through Add after lowercasing, so this single value is also recorded in _ListeH.
        /// </summary>
        public Cle(string donnee, string Contrainte)
        {
            _Contrainte = Contrainte;
            Add(donnee.ToLower());
        }

        public Cle(string[] donnee)
        {
            foreach (string don in donnee)
            {
                List.Add(don.ToLower());
            }
        }

        public Cle(string donnee)
        {
            Add(donnee.ToLower());
        }

        public string this[int index]
        {
            get
            {
                return ((string)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// A new value is appended and its index recorded. A value already in _ListeH is written
        /// back to its recorded slot, and 0 is returned rather than that slot's index. Example:
        /// Add("a") gives 0 and Add("b") gives 1; a second Add("b") rewrites slot 1 and gives 0. No
        /// lowercasing happens here.
        /// </summary>
        public int Add(string value)
        {
            int Pos = 0;

            if (_ListeH.ContainsKey(value))
            {
                this[(int)_ListeH[value]] = value;
            }
            else
            {
                Pos = List.Add(value);
                _ListeH.Add(value, Pos);
            }

            return Pos;
        }

        /// <summary>
        /// Appends every string as given, without lowercasing and without touching _ListeH.
        /// </summary>
        public void ArrayAdd(string[] value)
        {
            foreach (string str in value)
            {
                List.Add(str);
            }
        }

        public int IndexOf(string value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Positional insertion is refused: every call throws ArgumentException, whatever the
        /// arguments.
        /// </summary>
        public void Insert(int index, string value)
        {
            throw new ArgumentException("Ne pas utiliser cette fonction", "value");
        }

        public void Remove(string value)
        {
            _ListeH.Remove(value);
            List.Remove(value);
        }

        /// <summary>
        /// Runs after Clear has emptied the list; emptying _ListeH too keeps it from pointing at
        /// indexes that no longer exist.
        /// </summary>
        protected override void OnClearComplete()
        {
            _ListeH.Clear();

            base.OnClearComplete();
        }

        public bool Contains(string value)
        {
            return List.Contains(value);
        }

        protected override void OnInsert(int index, Object value)
        {
            if (!(value is string))
            {
                throw new ArgumentException("value must be of type string.", "value");
            }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is string))
            {
                throw new ArgumentException("value must be of type string.", "value");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is string))
            {
                throw new ArgumentException("newValue must be of type string.", "newValue");
            }
        }

        /// <summary>
        /// CollectionBase calls this before each add, insert, remove and set through List, so a
        /// non-string, null included, never enters the collection.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is string))
            {
                throw new ArgumentException("value must be of type string.");
            }
        }

        public Object Clone()
        {
            return AutoObject.StaticClone(this);
        }

        public Object Clone(Hashtable Analyse)
        {
            return AutoObject.StaticClone(Analyse, this);
        }

        /// <summary>
        /// A key with more items sorts after a shorter one. Equal counts compare item by item with
        /// string.CompareTo and stop at the first difference. Example: ["a","b"] against ["a"]
        /// gives 1, and ["a","c"] against ["a","b"] gives a positive value. Any other type is
        /// ordered by the text of the two type names.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Cle)
            {
                Cle liste = obj as Cle;

                if (Count > liste.Count)
                {
                    return 1;
                }
                else if (Count < liste.Count)
                {
                    return -1;
                }
                else
                {
                    int i = 0;

                    foreach (string cle in this)
                    {
                        int r = cle.CompareTo(liste[i]);

                        if (r != 0)
                        {
                            return r;
                        }

                        ++i;
                    }
                }
            }
            else
            {
                return GetType().ToString().CompareTo(obj.GetType().ToString());
            }

            return 0;
        }

        /// <summary>
        /// Uses the same ordering, but this instance is recorded in Analyse on its first visit. If
        /// it is already there, the method returns 0 without comparing items, which ends a
        /// comparison walk that comes back to the same key.
        /// </summary>
        public int CompareTo(Hashtable Analyse, object obj)
        {
            if (obj is Cle)
            {
                if (!Analyse.ContainsKey(this))
                {
                    Analyse.Add(this, 0);

                    Cle liste = obj as Cle;

                    if (Count > liste.Count)
                    {
                        return 1;
                    }
                    else if (Count < liste.Count)
                    {
                        return -1;
                    }
                    else
                    {
                        int i = 0;

                        foreach (string cle in this)
                        {
                            int r = cle.CompareTo(liste[i]);

                            if (r != 0)
                            {
                                return r;
                            }

                            ++i;
                        }
                    }
                }
            }
            else
            {
                return GetType().ToString().CompareTo(obj.GetType().ToString());
            }

            return 0;
        }
    }

    public class Cles : List<Cle>
    {
        public Cles()
        {
        }
    }
}
