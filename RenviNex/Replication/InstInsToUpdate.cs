/*
 * Replicates an insert that turns into an UPDATE when the row already exists locally, detected
 * through its unique field or through LocalKeys. _WriteSql picks the internal number, records it
 * on the instruction and in a NoReturn, runs the insert or SqlQueryUpdate, then the child
 * instructions. After the first run the instruction is marked INCREMENTALE, so a later run takes
 * the path that reuses the sent number.
 */
using System;
using TemplateObjet;
using logger;
using RepCommon;
using System.Xml.Serialization;
using RenviNex;


namespace RenviNex.Replication
{
    public class InstInsToUpdate : InstructionInsert
    {
        public InstInsToUpdate()
        { }

        public InstInsToUpdate(string table, Field[] fields)
            : base(table, fields)
        { }

        public InstInsToUpdate(string table, Fields fields)
            : base(table, fields)
        { }

        public string[] LocalKeys = null;

        public InstInsToUpdate(string table, string[] Keys, Field[] fields)
            : base(table, fields)
        {
            // The caller's array itself is kept and lowercased in place, so later changes to
            // either are shared.
            LocalKeys = Keys;
            for (int i = 0; i < LocalKeys.Length; i++)
            {
                LocalKeys[i] = LocalKeys[i].ToLower();
            }
        }

        public InstInsToUpdate(string table, string[] Keys, Fields fields)
            : base(table, fields)
        {
            LocalKeys = Keys;
            for (int i = 0; i < LocalKeys.Length; i++)
            {
                LocalKeys[i] = LocalKeys[i].ToLower();
            }
        }

        
        /// <summary>
        /// Builds one "column = value" pair per field with SafeValue, drops the trailing ", ", and
        /// targets the row by _ChampInterne, giving for two fields "UPDATE t SET a = x, b = y WHERE
        /// &lt;internal column&gt; = '42'".
        /// </summary>
        public virtual string SqlQueryUpdate(string Numero)
        {
            string names="";
            foreach (Field f in _Fields)
            {
                names = names+f.Champ + " = " + f.SafeValue(_Operation._Environment, _Operation._SqlConnection, false) + ", ";
            }
            names = names.TrimEnd(new char[] { ',', ' ' });
            return String.Format("UPDATE {0} SET {1} WHERE {2} = '{3}'", _Table, names, _ChampInterne, Numero);
        }


        protected internal override void _WriteSql(Operation Operation, double Version,NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn R = new NoReturn(this, _Table);

            if (TypeInstruction == TypeInstruction.INCREMENTALE)
            {
                _ChangeNumeroKey();


                // An incremental insert keeps the number sent in the _ChampInterne field rather
                // than computing a new one.
                if (!_ExistChampUnique())
                {
                    R.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
                    _Fields.Add(new Field(ChampInterne(), R.No_Interne.ToString()));
                    _ForceNoInterne(R.No_Interne.ToString());
                    _Execute();
                }

                else //s'il existe deja : equivalent a une instructionupdate
                {
                    string NoIntern = "";

                    //on fait la recherche de l'enregistrement 
                    //en fonction de la clé envoyée par le serveur
                    //cette clé est soit le champ unique, soit LocalKeys
                    if (LocalKeys == null)
                        NoIntern = _ReturnChampUnique();
                    else
                        NoIntern = _ReturnChampUnique(LocalKeys);

                    string Val = _Fields.ValeurChamp(_ChampInterne);
                    // With no local match, the sent number is used. A local match with a different
                    // number is passed to _GestionMappage with the sent and local values before
                    // the local row is updated.
                    if (NoIntern == "")
                    {
                        NoIntern=Val;
                    }
                    else
                    {
                        if (NoIntern!=Val)
                        {
                            _GestionMappage(Val,NoIntern);
                        }
                    }
                    
                    R.No_Interne = Convert.ToInt64(NoIntern);
         
                    _Fields.Add(new Field(ChampInterne(), R.No_Interne.ToString()));
                    _ForceNoInterne(R.No_Interne.ToString());
                    _Execute(SqlQueryUpdate(NoIntern));
                }
            }
            else
            {
                if (!_ExistChampUnique())
                {
                    // Only a fresh creation calls the AvantCreation hook, before CalNoInterne
                    // assigns a new number.
                    AvantCreation();
                    R.No_Interne = CalNoInterne();
                    _Fields.Add(new Field(ChampInterne(), R.No_Interne.ToString()));
                    _ForceNoInterne(R.No_Interne.ToString());
                    _Execute();
                }

                else //s'il existe deja : equivalent a une instructionupdate
                {
                    string NoIntern = "";

                    //on fait la recherche de l'enregistrement 
                    //en fonction de la clé envoyée par le serveur
                    //cette clé est soit le champ unique, soit LocalKeys
                    if (LocalKeys == null)
                        NoIntern = _ReturnChampUnique();
                    else
                        NoIntern = _ReturnChampUnique(LocalKeys);

                    R.No_Interne = Convert.ToInt64(NoIntern);
                    _Fields.Add(new Field(ChampInterne(), R.No_Interne.ToString()));
                    _ForceNoInterne(R.No_Interne.ToString());

                    _Execute(SqlQueryUpdate(NoIntern));

                }
            }


            // Child instructions run after this row is written, and this NoReturn is added after
            // theirs.
            TypeInstruction = TypeInstruction.INCREMENTALE;


            if (Instructions.Count != 0)
            {
                foreach (Instruction I in Instructions)
                {
                    I._WriteSql(Operation, Version,NoReturns);
                }
            }
            NoReturns.Add(R);
        }

        protected virtual void AvantCreation() { }


    }
}
