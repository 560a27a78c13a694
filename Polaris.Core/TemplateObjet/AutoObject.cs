/*
 * Deep-clones and deep-compares object graphs by reflection. Both walks share a Hashtable keyed by
 * object identity. Cloning maps each source object to its copy, so shared references stay shared
 * and cycles end; comparing records the objects already visited, so a cycle counts as equal.
 * Strings, primitives, enums and framework objects outside System.Collections are kept as they
 * are, while other objects and arrays are copied. IAutoObject implementations receive the same
 * Hashtable, so their own Clone and CompareTo join the same walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace TemplateObjet
{
    // Objet comparable et clonable en profondeur ; Analyse retient les objets déjà vus (cycles, références partagées).
    public interface IAutoObject
    {
        object Clone(Hashtable Analyse);
        int CompareTo(Hashtable Analyse, object obj);
    }

    // Comparaison et clonage en profondeur par réflexion sur les champs d'instance ([NonSerialized] exclus de la
    // comparaison et copiés par référence). Les objets du framework hors collections (connexions, flux, cultures...)
    // sont partagés, pas copiés.
    public static class AutoObject
    {
        /// <summary>
        /// Keys are matched by identity, so two distinct objects with equal values get separate
        /// entries, whatever their Equals and GetHashCode do.
        /// </summary>
        private class ParReference : IEqualityComparer
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static Hashtable NouvelleAnalyse() => new Hashtable(new ParReference());

        /// <summary>
        /// Climbs from the runtime type up to object, taking only the fields declared at each
        /// level, so private fields of base classes are included and none is listed twice.
        /// </summary>
        private static IEnumerable<FieldInfo> Champs(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static bool DuFramework(Type t)
        {
            // The namespace test is a plain prefix, so any namespace starting with "System" counts
            // as framework.
            return t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");
        }

        private static bool Partage(object o)
        {
            Type t = o.GetType();
            // Delegates, reflection objects, pointers and framework types are kept by reference,
            // but framework arrays and System.Collections types such as List<T> or Hashtable are
            // still walked field by field.
            return o is Delegate || o is MemberInfo || t.IsPointer || t == typeof(IntPtr)
                || (DuFramework(t) && !t.IsArray && !(t.Namespace ?? "").StartsWith("System.Collections"));
        }

        public static object StaticClone(object o)
        {
            return StaticClone(NouvelleAnalyse(), o);
        }

        public static object StaticClone(Hashtable Analyse, object o)
        {
            if (o == null)
                return null;
            // An object already met returns its copy, so two fields pointing to one object end up
            // pointing to one copy, and a cycle stops at the copy being built.
            if (Analyse.ContainsKey(o))
                return Analyse[o];
            Type t = o.GetType();
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array source = (Array)o, copie = Array.CreateInstance(t.GetElementType(), source.Length);
                // Registering the copy before its elements are filled lets an element that refers
                // back to the array receive the new array.
                Analyse[o] = copie;
                for (int i = 0; i < source.Length; i++)
                    copie.SetValue(Valeur(Analyse, source.GetValue(i)), i);
                return copie;
            }
            // No constructor or field initialiser runs on the copy; every field is then set from
            // the source.
            object clone = FormatterServices.GetUninitializedObject(t);
            Analyse[o] = clone;
            foreach (FieldInfo f in Champs(t))
            {
                object v = f.GetValue(o);
                // A [NonSerialized] field keeps the source's reference, unless that object has
                // already been copied in this walk, in which case the field points to the copy.
                f.SetValue(clone, f.IsNotSerialized ? (v != null && Analyse.ContainsKey(v) ? Analyse[v] : v) : Valeur(Analyse, v));
            }
            return clone;
        }

        private static object Valeur(Hashtable Analyse, object v)
        {
            // Other value types, such as DateTime or a user struct, go further: DateTime comes
            // back through Partage, and a user struct is copied field by field.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
                return v;
            // The identity lookup is skipped for value types, because each boxed value is a new
            // object that would never match an entry.
            if (!v.GetType().IsValueType && Analyse.ContainsKey(v))
                return Analyse[v];
            // Arrays of rank two or more are copied shallowly with Array.Clone, so their elements
            // are shared rather than cloned.
            if (v.GetType().IsArray && v.GetType().GetArrayRank() > 1)
                return ((Array)v).Clone();
            if (Partage(v))
                return v;
            if (v is IAutoObject)
                return ((IAutoObject)v).Clone(Analyse);
            return StaticClone(Analyse, v);
        }

        public static int StaticCompareTo(object a, object b)
        {
            return StaticCompareTo(NouvelleAnalyse(), a, b);
        }

        public static int StaticCompareTo(Hashtable Analyse, object a, object b)
        {
            return Compare(Analyse, a, b, true);
        }

        private static int CompareListes(Hashtable Analyse, IEnumerable a, IEnumerable b)
        {
            IEnumerator ea = a.GetEnumerator(), eb = b.GetEnumerator();
            while (true)
            {
                bool na = ea.MoveNext(), nb = eb.MoveNext();
                // After an equal common prefix, the shorter list sorts first: [1,2] against
                // [1,2,3] gives -1.
                if (!na || !nb)
                    return na == nb ? 0 : (na ? 1 : -1);
                int r = Compare(Analyse, ea.Current, eb.Current, false);
                if (r != 0)
                    return r;
            }
        }

        // Au niveau haut (racine), un IAutoObject est comparé champ par champ et non par sa propre méthode.
        private static int Compare(Hashtable Analyse, object a, object b, bool racine)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            Type t = a.GetType();
            if (t != b.GetType())
                return string.CompareOrdinal(t.FullName, b.GetType().FullName);
            if (a is string)
                return string.CompareOrdinal((string)a, (string)b);
            // Framework types that implement IComparable, such as decimal or DateTime, use their
            // own ordering.
            if (t.IsPrimitive || t.IsEnum || (DuFramework(t) && a is IComparable))
                return ((IComparable)a).CompareTo(b);
            if (!t.IsValueType)
            {
                // A reference already met in this walk counts as equal, which stops cycles;
                // Analyse records the pairing of a with b.
                if (Analyse.ContainsKey(a))
                    return 0;
                // A nested IAutoObject is compared by its own CompareTo, which receives the same
                // Analyse.
                if (a is IAutoObject && !racine)
                    return ((IAutoObject)a).CompareTo(Analyse, b);
                Analyse[a] = b;
            }
            if (a is IEnumerable)
                return CompareListes(Analyse, (IEnumerable)a, (IEnumerable)b);
            // Framework objects that Equals does not match are ordered by their ToString text.
            if (Partage(a))
                return Equals(a, b) ? 0 : string.CompareOrdinal(a.ToString(), b.ToString());
            foreach (FieldInfo f in Champs(t))
            {
                // [NonSerialized] fields are skipped, so two objects that differ only in such
                // fields compare equal.
                if (f.IsNotSerialized)
                    continue;
                int r = Compare(Analyse, f.GetValue(a), f.GetValue(b), false);
                if (r != 0)
                    return r;
            }
            return 0;
        }
    }
}
