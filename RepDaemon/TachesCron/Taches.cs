using System;
using System.IO;
using System.Linq;
using LoadResources;
using norroZo.Utilitaire;
using RenviNex;
using RenviNex.Replication;
using RenviNex.Utilitaire;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

// Tâches système du démon, que 004 CronTache.CreateCronTaskForNewRep planifie ("RepDaemon|RepDaemon.TachesCron.*").
namespace RepDaemon.TachesCron
{
    // Purge des fichiers temporaires du démon (VNWDaemon.TmpPath) de plus d'un jour.
    public class PurgeTempFiles : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            int nb = 0;
            if (Directory.Exists(ctx.Daemon.TmpPath))
                foreach (FileInfo f in new DirectoryInfo(ctx.Daemon.TmpPath).GetFiles("*", SearchOption.AllDirectories).Where(f => f.LastWriteTimeUtc < DateTime.UtcNow.AddDays(-1)))
                {
                    f.Delete();
                    nb++;
                }
            OutArgs.Message = LoadPack.StringFormat("{0} fichier(s) temporaire(s) effacé(s)", nb);
        }
    }

    // Recherche de mise à jour : la demande POLARIS_UPDATE (InstUpdatePolaris) d'une version plus récente que le programme est planifiée.
    public class SearchUpdate : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            ParamMajPolaris maj = SerializableXml<ParamMajPolaris>.LoadFromXML(ctx.Daemon.SqlPool.GetInternalDataValue(ctx.ProgressTraitment, ctx.SqlConnection, SqlConnectionsPool.InternalDataTypes.PolarisCurentUpdateQuery, ""));
            Version v = maj == null ? null : new InstUpdatePolaris().GetVersion(maj.VersionWanted);
            if (v == null || v <= LoadPack.ProductVersion)
            {
                OutArgs.Message = LoadPack.StringFormat("Pas de mise à jour plus récente que la version {0}", LoadPack.ProductVersionToString());
                return;
            }
            ctx.Daemon.PlanUpdate(maj, ctx.ProgressTraitment);
            OutArgs.Message = LoadPack.StringFormat("Mise à jour {0} planifiée", maj.VersionWanted);
        }
    }

    // Remise en exploitation des opérations en erreur (StoreWithError) : elles repassent en différé et le démon les rejoue.
    public class RepostOperations : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            long nb = ctx.SQLExecute(string.Format("UPDATE operations SET flag = {0}, erreur = NULL WHERE (flag & {1}) <> 0 AND erreur IS NOT NULL",
                (int)OperationFlag.Differed, (int)OperationFlag.Failed));
            ctx.Daemon.OnNewDelayedOperations();
            OutArgs.Message = LoadPack.StringFormat("{0} opération(s) remise(s) en exploitation", nb);
        }
    }

    // Maintenance de la base : balayage des quarantaines (Balai) puis VACUUM ANALYZE.
    public class BDDMaintenance : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            int nb = new Balai().Balayage(ctx.ProgressTraitment, ctx.SqlConnection, ctx.RepEnvironment, ctx.Daemon.SqlPool.BaseSchema);
            new SQLDirectReader(ctx.SqlConnection, TypeQuery.NonQuery, "VACUUM ANALYZE").Execute(ctx.ProgressTraitment);
            OutArgs.Message = LoadPack.StringFormat("{0} ligne(s) en quarantaine effacée(s), base analysée", nb);
        }
    }
}
