using System;
using System.ComponentModel;
using System.Reflection;

namespace TemplateObjet
{
    // Lecture des attributs portés par les membres d'une énumération.
    public static class EnumDescription
    {
        public static Attribute ReturnAttribute(Type attributeType, Enum valeur)
        {
            FieldInfo f = valeur.GetType().GetField(valeur.ToString());
            return f == null ? null : Attribute.GetCustomAttribute(f, attributeType);
        }

        // Texte de [Description] du membre, sinon son nom.
        public static string ReturnDescription(this Enum valeur)
        {
            DescriptionAttribute d = ReturnAttribute(typeof(DescriptionAttribute), valeur) as DescriptionAttribute;
            return d != null ? d.Description : valeur.ToString();
        }

        // Texte de [Category] du membre, sinon "".
        public static string ReturnCategory(Enum valeur)
        {
            CategoryAttribute c = ReturnAttribute(typeof(CategoryAttribute), valeur) as CategoryAttribute;
            return c != null ? c.Category : "";
        }
    }
}
