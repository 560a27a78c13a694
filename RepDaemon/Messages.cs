/*
 * _DemarreMessages registers the message processors and creates the spool folders. It then writes
 * one instance of every concrete work subclass it finds and reloads each spooled file into
 * _Travaux with its due date. _Stocke writes a work's file and records its path in
 * _FichiersTravaux. _Retire finds that path through the same work object, deletes the file and
 * drops the entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using logger;
using norroZo.IMail;
using RepCommon;
using TemplateObjet;

namespace RepDaemon
{
    // Messages unifiés et file de travaux persistante : un fichier XML par travail dans <ZonePath>/spool/travaux,
    // nommé par son échéance UTC, effacé une fois le travail exécuté, rechargé au démarrage.
    public partial class Daemon
    {
        private readonly Dictionary<RepQueuedWork, string> _FichiersTravaux = new Dictionary<RepQueuedWork, string>();

        private string _Spool => Path.Combine(Config.ZonePath, "spool", "travaux");

        private void _DemarreMessages()
        {
            UMessage.RegisterProcessingHandler(new UMessageMAIL());
            UMessage.RegisterProcessingHandler(new UMessageSMS());
            UMessage.RegisterProcessingHandler(new UMessageFTP());
            UMessage.RegisterProcessingHandler(new UMessageFILE());
            UMessage.RegisterProcessingHandler(new UMessageIMSG());
            Zalvaren.PolarisMailing.CampaignsClient.BaseUrl = Reglages.CampaignsUrl;
            Directory.CreateDirectory(Path.Combine(Config.ZonePath, "spool", "umessage"));
            Directory.CreateDirectory(_Spool);

            // XmlSerializer ne relit une classe dérivée qu'une fois celle-ci écrite dans le processus.
            string core = typeof(RepQueuedWork).Assembly.GetName().Name;
            // Only assemblies already loaded at this point and referencing the work's assembly by
            // name are scanned.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == core)))
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // A partly loadable assembly still contributes the types that did load.
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                // Only types with a public parameterless constructor can be instantiated here; all
                // others are skipped.
                foreach (Type t in types.Where(t => t.IsSubclassOf(typeof(RepQueuedWork)) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null))
                    SerializableXml<RepQueuedWork>.ToXml((RepQueuedWork)Activator.CreateInstance(t));
            }
            lock (_Travaux)
            {
                // Names start with zero-padded ticks, so text order is due-date order.
                foreach (string f in Directory.GetFiles(_Spool, "*.xml").OrderBy(f => f))
                {
                    RepQueuedWork w = SerializableXml<RepQueuedWork>.LoadFromXML(File.ReadAllText(f));
                    if (w == null)
                    {
                        // The file is neither queued nor deleted, so it stays on disk and is read
                        // again at the next start.
                        ULog.AppLog.Warning("Travail illisible gardé dans {0}", f);
                        continue;
                    }
                    _FichiersTravaux[w] = f;
                    // The first 19 characters are the ticks written by _Stocke, read back as UTC.
                    _Travaux.Add(Tuple.Create(new DateTime(long.Parse(Path.GetFileName(f).Substring(0, 19)), DateTimeKind.Utc), w));
                }
            }
        }

        private void _Stocke(RepQueuedWork work, DateTime date)
        {
            // D19 pads the ticks to 19 digits, e.g. 42 becomes 0000000000000000042, and the GUID
            // keeps two works due at the same tick apart.
            string f = Path.Combine(_Spool, date.ToUniversalTime().Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(f, work.ToXml());
            _FichiersTravaux[work] = f;
        }

        private void _Retire(RepQueuedWork work)
        {
            string f;
            if (_FichiersTravaux.TryGetValue(work, out f))
            {
                File.Delete(f);
                _FichiersTravaux.Remove(work);
            }
        }
    }
}
