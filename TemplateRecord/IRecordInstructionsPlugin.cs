/*
 * Hooks that an add-on implements to join a RecordSQLObject record's work: completing the data
 * read for a reference, adding its own rows to the Instructions of a delete, create or update, and
 * receiving the replication NoReturns once they are posted.
 */
using DesignProgress;
using RenviNex.Replication;

namespace TemplateRecord
{
    // Add-on d'une fiche RecordSQLObject qui complète ses lectures et ses instructions d'écriture.
    public interface IRecordInstructionsPlugin
    {
        void OnInstructionsDataLoading(RecordSQLObject Record, Traitment Traitment, object Reference, object[] Donnees);
        void OnInstructionsDelete(RecordSQLObject Record, Traitment Traitment, object[] References, Instructions Instructions);
        void OnInstructionsCreate(RecordSQLObject Record, Instructions Instructions);
        void OnInstructionsUpdate(RecordSQLObject Record, object Reference, Instructions Instructions);
        void OnInstructionsPosted(RecordSQLObject Record, Traitment Traitment, object Reference, NoReturns NoReturns);
    }
}
