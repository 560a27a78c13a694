using System.Collections.Generic;
using System.Data;

namespace RepGestionSQL
{
    // Façon d'exécuter une requête : lecture des lignes, nombre de lignes modifiées, ou valeur unique.
    public enum TypeQuery
    {
        Lecture = 0,
        NonQuery = 1,
        Update = NonQuery,
        ExecuteNonQueryReturningRows = NonQuery,
        Scalaire = 2,
    }

    // Une requête d'un SQLDirectReader, reconnue dans les résultats par son UID.
    public class SQLQuery
    {
        public readonly int UID;
        public readonly TypeQuery Type;
        public readonly string Sql;
        // Valeurs des paramètres @nom de la requête.
        public readonly IDictionary<string, object> Parametres;

        public SQLQuery(int UID, string Sql)
            : this(UID, TypeQuery.Lecture, Sql)
        {
        }

        public SQLQuery(int UID, TypeQuery Type, string Sql)
        {
            this.UID = UID;
            this.Type = Type;
            this.Sql = Sql;
        }

        public SQLQuery(int UID, string Sql, IDictionary<string, object> Parametres)
            : this(UID, TypeQuery.Lecture, Sql)
        {
            this.Parametres = Parametres;
        }
    }

    // Résultat d'une requête : le lecteur des lignes (Lecture), le nombre de lignes touchées ou la valeur (Scalaire).
    public class SQLReaderResult
    {
        public readonly SQLQuery Query;
        public readonly IDataReader DataReader;
        public readonly long SqlNbRowAltered;
        public readonly object ScalarResult;

        public SQLReaderResult(SQLQuery Query, IDataReader DataReader, long SqlNbRowAltered, object ScalarResult)
        {
            this.Query = Query;
            this.DataReader = DataReader;
            this.SqlNbRowAltered = SqlNbRowAltered;
            this.ScalarResult = ScalarResult;
        }
    }
}
