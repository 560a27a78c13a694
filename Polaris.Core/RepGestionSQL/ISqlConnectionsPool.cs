/*
 * Defines the contracts of a connection provider, plus SqlDirectConnection, which presents one
 * connection that is already open as a full pool. GetConnection hands back the stored connection
 * and Delock does nothing, so code written against the pool interface can run on a transaction's
 * connection without taking or returning one. Schema and optimisation calls are forwarded to the
 * wrapped pool.
 */
using System.Data;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
    // Fournisseur de connexions : une connexion prise par GetConnection est rendue par Delock.
    public interface ISqlConnectionsPoolPrimaire
    {
        IDbConnection GetConnection(ProgressTraitment Traitment, int Timeout = -1);
        void Delock(IDbConnection Connection);
    }

    public interface ISqlConnectionsPool : ISqlConnectionsPoolPrimaire
    {
        InfoTables BaseSchema { get; }
        void SetOptimisation(IDbConnection Connection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit);
        void RestaureOptimisation(IDbConnection Connection);
    }

    // Pool réduit à une seule connexion (celle d'une transaction en cours) : tous ses lecteurs la partagent.
    public class SqlDirectConnection : ISqlConnectionsPool
    {
        public readonly ISqlConnectionsPool BasePooler;
        private readonly IDbConnection _Connection;

        public SqlDirectConnection(ISqlConnectionsPool BasePooler, IDbConnection Connection)
        {
            this.BasePooler = BasePooler;
            _Connection = Connection;
        }

        public InfoTables BaseSchema => BasePooler.BaseSchema;

        public IDbConnection GetConnection(ProgressTraitment Traitment, int Timeout = -1)
        {
            // Returns the same connection on every call, whatever Traitment and Timeout are, so
            // every reader given this adapter works on that one connection.
            return _Connection;
        }

        /// <summary>
        /// Releasing nothing leaves the connection open for the owner who passed it in, even when
        /// SQLDirectReader hands back what it borrowed through this adapter.
        /// </summary>
        public void Delock(IDbConnection Connection)
        {
        }

        public void SetOptimisation(IDbConnection Connection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            BasePooler.SetOptimisation(Connection, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public void RestaureOptimisation(IDbConnection Connection)
        {
            BasePooler.RestaureOptimisation(Connection);
        }
    }
}
