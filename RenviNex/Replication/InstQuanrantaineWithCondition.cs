/*
 * Quarantines rows matched by a condition instead of deleting them, by reusing the
 * delete-with-condition instruction and replacing only its SQL. The condition is a format string
 * whose placeholders receive the local numbers that the inherited _WriteSql maps from INumbers
 * before it executes.
 */
using RepCommon;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using TemplateObjet;

namespace RenviNex.Replication
{
    public class InstQuanrantaineWithCondition : InstructionDeleteWithCondition
    {
        public InstQuanrantaineWithCondition()
        {}
        public InstQuanrantaineWithCondition(string table, string condition, TypeQuarantaine Quarantaine)
            : base(table, condition)
        {
            _Quarantaine = Quarantaine;
        }

        public InstQuanrantaineWithCondition(string table, string condition, TypeQuarantaine Quarantaine, Field[] no_internes)
            : base(table, condition, no_internes)
        {
            _Quarantaine = Quarantaine;
        }



        public InstQuanrantaineWithCondition(bool ErrSiPasDeTupleTrouve)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }
        public InstQuanrantaineWithCondition(string table, string condition, TypeQuarantaine Quarantaine, bool ErrSiPasDeTupleTrouve)
            : this(table, condition, Quarantaine)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public InstQuanrantaineWithCondition(string table, string condition, TypeQuarantaine Quarantaine, Field[] no_internes, bool ErrSiPasDeTupleTrouve)
            : this(table, condition, Quarantaine,no_internes)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        protected TypeQuarantaine _Quarantaine = TypeQuarantaine.QUARANTAINE;

        [DefaultValue(TypeQuarantaine.QUARANTAINE)]
        [XmlAttribute("TQuarantaine")]
        public TypeQuarantaine Quarantaine
        {
            get { return _Quarantaine; }
            set { _Quarantaine = value; }
        }

        protected internal override string _SqlQuery()
        {
            // With Condition "no_client = {0}" and INumbers mapped to "42", the filter becomes
            // "no_client = 42", and the column receives the integer value of the TypeQuarantaine.
            // Before mapping, _IMappedNo is empty and any placeholder makes string.Format throw.
            return String.Format("UPDATE {1} SET Quarantaine = {0} WHERE {2}", (int)Quarantaine, _Table, String.Format(_Condition, _IMappedNo));
        }
    }
}
