using System;
using TemplateObjet;

namespace RepGestionSQL
{
    // Lecture SQL sur le pool du poste (SGBDM.ListeConnexions) ; sans ThrowErrors, une erreur est journalisée et la lecture rend rien.
    public class SQLReader : SQLDirectReader
    {
        public delegate void DataReadyEventHandler(SQLReader Reader, SQLReaderResult Result);

        public event DataReadyEventHandler DatasReady;

        public bool ThrowErrors;
        public object ContextData;

        public SQLReader(string Sql)
            : base(LienSGBDM.SGBDM.ListeConnexions, Sql)
        {
            DatasTraitment += (Reader, Result) => DatasReady?.Invoke(this, Result);
        }

        public override void Execute(ProgressTraitment parent = null)
        {
            try
            {
                base.Execute(parent);
            }
            catch (Exception ex) when (!ThrowErrors && !(ex is OperationCanceledException))
            {
                Logs.Error(ex, "Lecture SQL");
            }
        }
    }
}
