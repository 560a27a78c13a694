using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    // Liste typée sérialisable.
    [Serializable]
    public class CollectionClass<T> : List<T>
    {
    }
}
