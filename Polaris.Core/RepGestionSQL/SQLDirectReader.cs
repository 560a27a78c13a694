using System.Collections.Generic;
using System.Data;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
    // Exécute une suite de requêtes sur une connexion (donnée, ou empruntée au pool le temps de l'exécution) :
    // DatasTraitment reçoit le résultat de chaque requête, puis RawTraitement la connexion elle-même.
    public class SQLDirectReader : ProgressTraitment
    {
        public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);
        public delegate void RawTraitementEventHandler(SQLDirectReader Reader);

        public event DataTraitmentEventHandler DatasTraitment;
        public event RawTraitementEventHandler RawTraitement;

        private readonly ISqlConnectionsPoolPrimaire _Pool;
        private readonly List<SQLQuery> _Queries = new List<SQLQuery>();

        public object ContextReturnData;
        public IDbConnection SQLConnection { get; private set; }

        public SQLDirectReader(ISqlConnectionsPoolPrimaire Pool, string Sql = "", params SQLQuery[] Queries)
        {
            _Pool = Pool;
            _Init(Sql, Queries);
        }

        public SQLDirectReader(ISqlConnectionsPoolPrimaire Pool, SQLQuery[] Queries)
            : this(Pool, "", Queries)
        {
        }

        public SQLDirectReader(ISqlConnectionsPoolPrimaire Pool, TypeQuery Type, string Sql)
            : this(Pool, "", new SQLQuery(0, Type, Sql))
        {
        }

        public SQLDirectReader(IDbConnection Connection, string Sql = "", params SQLQuery[] Queries)
        {
            SQLConnection = Connection;
            _Init(Sql, Queries);
        }

        public SQLDirectReader(IDbConnection Connection, SQLQuery[] Queries)
            : this(Connection, "", Queries)
        {
        }

        public SQLDirectReader(IDbConnection Connection, TypeQuery Type, string Sql)
            : this(Connection, "", new SQLQuery(0, Type, Sql))
        {
        }

        private void _Init(string Sql, SQLQuery[] Queries)
        {
            if (!string.IsNullOrEmpty(Sql))
                _Queries.Add(new SQLQuery(0, Sql));
            if (Queries != null)
                _Queries.AddRange(Queries);
        }

        public SQLDirectReader OnData(DataTraitmentEventHandler Handler)
        {
            DatasTraitment += Handler;
            return this;
        }

        // Lancé par Execute(parent) de ProgressTraitment, sous le journal et l'annulation du parent.
        protected override void Run()
        {
            bool Emprunt = SQLConnection == null;
            if (Emprunt)
                SQLConnection = _Pool.GetConnection(this);
            try
            {
                foreach (SQLQuery Query in _Queries)
                {
                    CancelCheck();
                    _Execute(Query);
                }
                RawTraitement?.Invoke(this);
            }
            finally
            {
                if (Emprunt)
                {
                    _Pool.Delock(SQLConnection);
                    SQLConnection = null;
                }
            }
        }

        private void _Execute(SQLQuery Query)
        {
            using (IDbCommand Command = SQLConnection.CreateCommand())
            {
                Command.CommandText = Query.Sql;
                if (Query.Parametres != null)
                    foreach (KeyValuePair<string, object> Parametre in Query.Parametres)
                    {
                        IDbDataParameter P = Command.CreateParameter();
                        P.ParameterName = Parametre.Key;
                        P.Value = Parametre.Value;
                        Command.Parameters.Add(P);
                    }
                switch (Query.Type)
                {
                    case TypeQuery.Scalaire:
                        object Valeur = Command.ExecuteScalar();
                        DatasTraitment?.Invoke(this, new SQLReaderResult(Query, null, 0, Valeur));
                        break;
                    case TypeQuery.NonQuery:
                        int Nb = Command.ExecuteNonQuery();
                        DatasTraitment?.Invoke(this, new SQLReaderResult(Query, null, Nb, null));
                        break;
                    default:
                        using (DataZalvaren Reader = new DataZalvaren(Command.ExecuteReader()))
                            DatasTraitment?.Invoke(this, new SQLReaderResult(Query, Reader, Reader.RecordsAffected, null));
                        break;
                }
            }
        }

        // Gestionnaire prêt à l'emploi : garde dans ContextReturnData (int) le nombre de lignes modifiées.
        public static void ReadNbModifDataTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.ContextReturnData = (int)SqlDataResult.SqlNbRowAltered;
        }

        public static object Scalar(ProgressTraitment Traitment, IDbConnection Connection, string Sql)
        {
            object Resultat = null;
            new SQLDirectReader(Connection, TypeQuery.Scalaire, Sql)
                .OnData((Reader, SqlDataResult) => Resultat = SqlDataResult.ScalarResult)
                .Execute(Traitment);
            return Resultat;
        }
    }
}
