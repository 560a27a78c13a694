/*
 * Updates a row of the magasin table, first translating a code_depot value sent by the server into
 * the local internal number of the magasin it refers to.
 */
using System;
using TemplateObjet;
using logger;
using RepCommon;
using System.Xml.Serialization;

namespace RenviNex.Replication
{
    public class InstUpdateMagasin : InsUpdateMagic
    {
        public InstUpdateMagasin() { }
        public InstUpdateMagasin(Field[] fields,string No_Interne)
            : base("magasin", fields,No_Interne)
        {}

        public InstUpdateMagasin(Fields fields, string No_Interne)
            : base("magasin", fields, No_Interne)
        { }

        public InstUpdateMagasin(Field[] fields, Int64? Numero)
            : base("magasin", fields, Numero)
        { }

        public InstUpdateMagasin(Field[] fields, MagicNumber Numero)
            : base("magasin", fields, Numero)
        { }

        public InstUpdateMagasin(Fields fields, MagicNumber Numero)
            : base("magasin", fields, Numero)
        { }


        protected internal override void _WriteSql(Operation Operation,double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            string val = Fields.ValeurChampNull("code_depot");
            // A missing field or "%nil%" is left as is. Otherwise the sent value is looked up as
            // no_magasin in magasin and added back as code_depot before the base update runs.
            if (val != null && val != "%nil%")
            {
                string rid = _ReturnRNoInterne("no_magasin", val, "magasin", null);
                Fields.Add(new Field("code_depot", rid));
            }
            base._WriteSql(Operation,Version ,NoReturns);
        }
    }
}
