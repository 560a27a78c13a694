/*
 * Keeps an ordered collection of named fields where a name appears at most once, compared without
 * regard to case. A field's name comes from the public field or property called Champ on its
 * concrete class, read by reflection. Adding a field whose name already exists replaces the old
 * one in place and keeps its position; lookups and removals scan the list linearly by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace TemplateObjet
{
    // Champ nommé : son nom (Reference) est la valeur du membre public « Champ » de la classe dérivée.
    [Serializable]
    public abstract class TChamp
    {
        [XmlIgnore]
        public virtual string Reference
        {
            get
            {
                // A public field named Champ takes precedence over a property of the same name;
                // with neither, the reference is null. The member must hold a string, or the cast
                // throws.
                FieldInfo f = GetType().GetField("Champ");
                if (f != null)
                    return (string)f.GetValue(this);
                PropertyInfo p = GetType().GetProperty("Champ");
                return p == null ? null : (string)p.GetValue(this, null);
            }
        }
    }

    // Liste de champs d'ordre fixe où un nom (sans casse) n'apparaît qu'une fois : Add remplace le champ du même nom.
    [Serializable]
    public class TChamps<T> : CollectionBase, IEnumerable<T> where T : TChamp
    {
        protected ArrayList _ListeH => InnerList;

        public T this[int index] => (T)InnerList[index];

        private int IndexOf(string nom)
        {
            for (int i = 0; i < InnerList.Count; i++)
                if (string.Equals(((T)InnerList[i]).Reference, nom, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        protected override void OnValidate(object value)
        {
            // CollectionBase calls this before every insert or set made through List, so only T
            // instances enter the collection.
            if (!(value is T))
                throw new ArgumentException("Champ de type " + typeof(T).Name + " attendu");
        }

        public void Add(T champ)
        {
            int i = IndexOf(champ.Reference);
            if (i >= 0)
                List[i] = champ;
            else
                List.Add(champ);
        }

        public void Add(T[] champs)
        {
            foreach (T c in champs)
                Add(c);
        }

        public void Add(TChamps<T> champs)
        {
            foreach (T c in champs)
                Add(c);
        }

        public bool Remove(T champ)
        {
            // Removes by name, so it removes whichever stored field has the same reference, not
            // necessarily this instance.
            return champ != null && Remove(champ.Reference);
        }

        public bool Remove(string nom)
        {
            int i = IndexOf(nom);
            if (i >= 0)
                RemoveAt(i);
            return i >= 0;
        }

        public T ReturnObjectIfExists(string nom)
        {
            int i = IndexOf(nom);
            return i >= 0 ? this[i] : null;
        }

        // null quand le champ manque : les appelants (Fields.ValeurChamp, InstArticle, InstructionIU) le testent.
        public T ReturnObject(string nom)
        {
            return ReturnObjectIfExists(nom);
        }

        public T[] ToArray()
        {
            return (T[])InnerList.ToArray(typeof(T));
        }

        /// <summary>
        /// Typed enumerator that hides CollectionBase's non-generic one; foreach over a
        /// TChamps&lt;T&gt; uses it.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            foreach (T c in InnerList)
                yield return c;
        }
    }
}
