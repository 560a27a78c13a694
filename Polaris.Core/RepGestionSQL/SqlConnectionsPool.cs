using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepCommon;
using RepGestionSQL.SqlConsult;
using TemplateObjet;

namespace RepGestionSQL
{
    // Pool de connexions PostgreSQL ouvert sur l'adresse de la base (postgresql://user:motdepasse@hote:port/base).
    public class SqlConnectionsPool : ISqlConnectionsPool
    {
        // Données internes du réplicateur, rangées dans la table internaldatas sous le nom en Description.
        public enum InternalDataTypes
        {
            [Description("POLARIS_UPDATE")] PolarisCurentUpdateQuery,
            [Description("SAVED_REP_BUTTOM_MAP")] SavedRepButtomMap,
            [Description("LOC_MAP")] LocMap,
        }

        public int MaxConnections = 20;
        public VNWURL DbURL { get; private set; }

        private string _ConnectionString;
        private readonly Stack<NpgsqlConnection> _Libres = new Stack<NpgsqlConnection>();
        private readonly Dictionary<IDbConnection, int> _Prises = new Dictionary<IDbConnection, int>();
        private int _Generation;
        private readonly object _SyncSchema = new object();
        private InfoTables _BaseSchema;

        public void Init(string Url)
        {
            VNWURL u = VNWURL.FromString(Url);
            u.Path = u.Path.TrimStart('/');
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder
            {
                Host = u.Host == "" ? "127.0.0.1" : u.Host,
                Port = u.Port > 0 ? u.Port : 5432,
                Database = u.Path,
                Username = u.User,
                Password = u.Password,
                Pooling = false,
                CommandTimeout = 0,
            };
            lock (_SyncSchema)
            {
                DbURL = u;
                _ConnectionString = b.ConnectionString;
                _BaseSchema = null;
            }
            CloseConnections(null);
        }

        public IDbConnection GetConnection(ProgressTraitment Traitment, int Timeout = -1)
        {
            if (_ConnectionString == null)
                throw new InvalidOperationException("Pool de connexions SQL non initialisé");
            DateTime Limite = Timeout < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(Timeout);
            NpgsqlConnection Connection = null;
            lock (_Libres)
            {
                while (_Libres.Count == 0 && _Prises.Count >= MaxConnections)
                {
                    if (DateTime.UtcNow >= Limite)
                        throw new TimeoutException("Aucune connexion SQL libre");
                    Monitor.Wait(_Libres, 100);
                    Traitment?.CancelCheck();
                }
                Connection = _Libres.Count > 0 ? _Libres.Pop() : new NpgsqlConnection(_ConnectionString);
                _Prises.Add(Connection, _Generation);
            }
            try
            {
                if (Connection.FullState != ConnectionState.Open)
                {
                    Connection.Close();
                    Connection.Open();
                }
                return Connection;
            }
            catch
            {
                lock (_Libres)
                    _Prises.Remove(Connection);
                Connection.Dispose();
                throw;
            }
        }

        public void Delock(IDbConnection Connection)
        {
            lock (_Libres)
            {
                int Generation;
                if (Connection == null || !_Prises.TryGetValue(Connection, out Generation))
                    return;
                _Prises.Remove(Connection);
                if (Generation == _Generation && Connection.State == ConnectionState.Open)
                    _Libres.Push((NpgsqlConnection)Connection);
                else
                    Connection.Dispose();
                Monitor.Pulse(_Libres);
            }
        }

        // Ferme les connexions libres ; celles en cours d'usage le seront à leur retour.
        public void CloseConnections(ProgressTraitment Traitment)
        {
            lock (_Libres)
            {
                Traitment?.Logs.Info("Fermeture de {0} connexion(s) SQL libre(s)", _Libres.Count);
                while (_Libres.Count > 0)
                    _Libres.Pop().Dispose();
                _Generation++;
                Monitor.PulseAll(_Libres);
            }
        }

        // Schéma de la base, lu une seule fois.
        public InfoTables BaseSchema
        {
            get
            {
                lock (_SyncSchema)
                {
                    if (_BaseSchema == null)
                    {
                        IDbConnection Connection = GetConnection(null);
                        try
                        {
                            _BaseSchema = InfoTables.Load(Connection);
                        }
                        finally
                        {
                            Delock(Connection);
                        }
                    }
                    return _BaseSchema;
                }
            }
        }

        public void SetOptimisation(IDbConnection Connection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            _NonQuery(Connection, string.Format("SET geqo_threshold = {0}; SET join_collapse_limit = {1}; SET from_collapse_limit = {2}",
                geqo_threshold, join_collapse_limit, from_collapse_limit));
        }

        public void RestaureOptimisation(IDbConnection Connection)
        {
            _NonQuery(Connection, "RESET geqo_threshold; RESET join_collapse_limit; RESET from_collapse_limit");
        }

        private static void _NonQuery(IDbConnection Connection, string Sql)
        {
            using (IDbCommand Command = Connection.CreateCommand())
            {
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
            }
        }

        public string GetInternalDataValue(ProgressTraitment Traitment, IDbConnection Connection, InternalDataTypes Type, string Defaut = "")
        {
            return InternalDatas.Lire(Traitment, _Source(Connection), EnumDescription.ReturnDescription(Type), Defaut);
        }

        public void SetInternalDataValue(ProgressTraitment Traitment, IDbConnection Connection, InternalDataTypes Type, string Valeur)
        {
            InternalDatas.Ecrire(Traitment, _Source(Connection), EnumDescription.ReturnDescription(Type), Valeur);
        }

        private ISqlConnectionsPoolPrimaire _Source(IDbConnection Connection)
        {
            return Connection == null ? (ISqlConnectionsPoolPrimaire)this : new SqlDirectConnection(this, Connection);
        }
    }
}
