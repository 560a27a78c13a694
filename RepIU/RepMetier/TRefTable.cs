using System;

namespace norroZo
{
    // Lecture/écriture d'une colonne par un objet métier.
    public enum TypeRW
    {
        None = 0,
        ReadWrite = 1,
    }
}

namespace RepMetier
{
    // Normal : table propre de l'objet ; Assoc : table d'association écrite avec sa table parente.
    public enum TypeInsWrite
    {
        Normal = 0,
        Assoc = 1,
    }

    // Description d'une table d'un objet métier : nom, clé "no_<table>", valeurs initiales (EvConstruction).
    public class TRefTable
    {
        public class EventArgsConstruction : EventArgs
        {
            public TClassTable Parent;
        }

        public class EventArgsAddNewClassTable : EventArgs
        {
            public TClassTable ClassTable;
            public object Champs;
        }

        public readonly string Table;
        public TypeInsWrite TypeInsWrite = TypeInsWrite.Normal;
        public event EventHandler<EventArgsConstruction> EvConstruction;
        public event EventHandler<EventArgsAddNewClassTable> EvAddNewClassTable;

        public TRefTable(string Table)
        {
            this.Table = Table;
        }

        /// <summary>
        /// Key column name built from the table name: "app_access" gives "no_app_access".
        /// </summary>
        public string Cle => "no_" + Table;

        internal void OnConstruction(TClassTable Parent)
        {
            // Runs each subscriber so it can fill in the initial column values of a new row. With
            // no subscriber, nothing is set.
            EvConstruction?.Invoke(this, new EventArgsConstruction { Parent = Parent });
        }

        internal void OnAddNewClassTable(TClassTable ClassTable, object Champs)
        {
            // The fields object is passed through unchanged. With no subscriber, nothing happens.
            EvAddNewClassTable?.Invoke(this, new EventArgsAddNewClassTable { ClassTable = ClassTable, Champs = Champs });
        }
    }

    // Condition SQL sur une table, pour Load/Read.
    public class ChampWhere
    {
        public readonly string Table;
        public readonly string Sql;

        public ChampWhere(string Table, string Sql)
        {
            this.Table = Table;
            this.Sql = Sql;
        }
    }
}
