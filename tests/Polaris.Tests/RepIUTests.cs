/*
 * Unit tests that need no replication daemon: SMS sending against a local comm-api stub, rights
 * masked by a licence, thumbnail sizing, the cache store, distribution lists, message XML round
 * trip and log scoping. Several tests build CtxSansBase, a business context whose service members
 * throw, so a test fails at once if the code under test reaches a database or replicator. The SMS
 * test starts a Python stub on a free loopback port and points SendSMS at it. It retries the first
 * call until the stub answers, then adds credit through the stub's test endpoint.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IOLicence;
using norroZo.Utilitaire;
using RenviNex;
using RepClient.Api;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    public class RepIUTests
    {
        // Contexte sans base ni réplicateur : SendSMS n'en lit que la licence (ici absente : identifiants vides).
        class CtxSansBase : ContexteMetier
        {
            /// <summary>
            /// All collaborators are null or empty, and the licence is a default IOLicence.
            /// Rights(false) is passed as the rights object.
            /// </summary>
            public CtxSansBase() : base(new ProgressTraitment(), null, null, new Rights(false), true, "", 0, new IOLicence.IOLicence(), "", false, false, 0, false, "", false) { }
            /// <summary>
            /// Each service member throws NotSupportedException, so any use of these members fails
            /// with a clear exception.
            /// </summary>
            public override UCacheStore CacheStore => throw new NotSupportedException();
            public override TemplateObjet.ParamsControl.ParamsSet ParamsSet => throw new NotSupportedException();
            public override ApiClientsManager APIs => throw new NotSupportedException();
            public override ContexteMetier GetNewConnexion() => throw new NotSupportedException();
            public override RenviNex.Replication.NoReturns SendToReplicateur(RenviNex.Replication.RepJob Job) => throw new NotSupportedException();
            public override RenviNex.Replication.NoReturns SendToReplicateur(RenviNex.Replication.Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normale, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false) => throw new NotSupportedException();
            public override void EnqueueWork(RepCommon.RepQueuedWork Work, DateTime executionDate = default(DateTime)) => throw new NotSupportedException();
            public override string SendFilesToReplicateur(Stream data, string filename_to = null) => throw new NotSupportedException();
            public override ContexteTransaction Transaction(bool Reload = true) => throw new NotSupportedException();
            public override RenviNex.Replication.NoReturns Commit() => throw new NotSupportedException();
            public override void RollBack() => throw new NotSupportedException();
            public override bool IsTransaction => false;
            public override string TmpExePath => Path.GetTempPath();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free loopback port. The listener is stopped at
        /// once so the stub can take that port.
        /// </summary>
        static int PortLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void SendSMS_RefuseSansCreditPuisEnvoieApresCredit()
        {
            int port = PortLibre();
            string stub = Path.Combine(RepDaemonBase.Depot(), "stubs", "commapi", "commapi.py");
            using (Process p = Process.Start(new ProcessStartInfo("python3", stub + " --port " + port) { UseShellExecute = false }))
            {
                try
                {
                    SendSMS.CommApiUrl = "http://127.0.0.1:" + port;
                    CtxSansBase ctx = new CtxSansBase();
                    SendSMS sms = null;
                    // The stub needs time to start. Up to 50 tries 100 ms apart (about 5 seconds)
                    // are made, and a WebException means it is not listening yet.
                    for (int i = 0; i < 50 && sms == null; i++)
                    {
                        try { sms = new SendSMS(ctx); sms.GetSoldeSMS(ctx); }
                        catch (WebException) { sms = null; System.Threading.Thread.Sleep(100); }
                    }
                    Assert.Equal(0, sms.GetSoldeSMS(ctx));
                    // With a balance of 0, sending to two numbers must fail, and the error message
                    // must mention "insuffisant".
                    Exception e = Assert.ThrowsAny<Exception>(() => sms.SetEnvoiPublicPostage(ctx, "Promo", "Soldes à -20%", new System.Text.StringBuilder("0612345678\n0698765432\n"), true));
                    Assert.Contains("insuffisant", e.Message);

                    using (WebClient wc = new WebClient())
                        wc.UploadString("http://127.0.0.1:" + port + "/test/credit", "login=&credit=5");
                    // The last argument is true here, and the job is expected back already
                    // finished.
                    SendSMS.Travail t = sms.SetEnvoiPublicPostage(ctx, "Promo", "Soldes à -20%", new System.Text.StringBuilder("0612345678\n0698765432\n"), true);
                    Assert.Equal(SendSMS.StatutTravail.Termine, t.statut);
                    Assert.Equal(2, t.cpt_total_envoi);
                    // Two messages of one point each leave 5 − 2 = 3.
                    Assert.Equal(3, sms.GetSoldeSMS(ctx));
                }
                finally
                {
                    p.Kill();
                }
            }
        }

        [Fact]
        public void Droits_MasquesParLaLicence()
        {
            // Rights can be named by enum name or, in the next line, by the numeric value as a
            // string. LogicalOr merges them into one mask.
            Rights profil = Rights.FromString("ENVOIE_SMS, GestionPub", false);
            profil.LogicalOr(Rights.FromString(((long)CSTRights.Desabo).ToString(), false));
            Assert.True(profil.ContainsAll(CSTRights.ENVOIE_SMS | CSTRights.Desabo));

            Rights sansLicence = Rights.FromString("*", false);
            // The master rights for a null licence remove everything from "*", leaving Aucun.
            sansLicence.LogicalAnd(OriginalToken.GetMasterRights(null, TokenKind.GESTION));
            Assert.Equal(CSTRights.Aucun, sansLicence.Masque);

            // A licence that grants only ENVOIE_SMS keeps that one right from ENVOIE_SMS |
            // GestionPub | Desabo.
            profil.LogicalAnd(OriginalToken.GetMasterRights(new IOLicence.IOLicence { Droits = CSTRights.ENVOIE_SMS }, TokenKind.GESTION));
            Assert.Equal(CSTRights.ENVOIE_SMS, profil.Masque);
        }

        [Fact]
        public void Vignette_TientDansLaTailleSansAgrandir()
        {
            // GetTempFileName creates an empty file; the ".png" suffix gives the paths actually
            // written and read below.
            string src = Path.GetTempFileName() + ".png", dst = Path.GetTempFileName() + ".png";
            using (Bitmap b = new Bitmap(400, 200))
                b.Save(src, System.Drawing.Imaging.ImageFormat.Png);
            // A 400 x 200 image fitted into 128 x 128 keeps its ratio: 128 x 64.
            EmbeddedHttpServer.Core.HttpResource.BuildThumbnail(src, dst, new Size(128, 128));
            using (Image i = Image.FromFile(dst))
                Assert.Equal(new Size(128, 64), i.Size);
            // A larger box does not enlarge the image, so it stays 400 x 200.
            EmbeddedHttpServer.Core.HttpResource.BuildThumbnail(src, dst, new Size(1024, 1024));
            using (Image i = Image.FromFile(dst))
                Assert.Equal(new Size(400, 200), i.Size);
        }

        // Messagerie, caches et journaux sur lesquels reposent UMessage, MetierMsg et CronTache.
        [Fact]
        public void CacheStore_AddPuisGetEtGetOrCreate_MemeCache()
        {
            // The store keys caches by their key and value types. Get and GetOrCreate return the
            // instance already added, and the GetOrCreate factory is not used.
            UCacheStore store = new UCacheStore();
            USingleCache<string, Version> cache = new USingleCache<string, Version>("versions", (c, k) => new Version(k));
            store.Add(cache);
            Assert.Same(cache, store.Get<string, Version>());
            Assert.Same(cache, store.GetOrCreate<string, Version>(() => new USingleCache<string, Version>("autre", null)));
            // The loader builds a Version from the key "1.2" on first Fetch. CtxSansBase is enough
            // because the loader uses no service.
            Assert.Equal(new Version(1, 2), store.Get<string, Version>().Fetch(new CtxSansBase(), "1.2"));
            // A second cache with the same type pair is rejected.
            Assert.ThrowsAny<Exception>(() => store.Add(new USingleCache<string, Version>("double", null)));
        }

        [Fact]
        public void ListeDiffusion_SansDoublonNiExclus()
        {
            string liste = norroZo.IMail.MetierMsg.ParseListeDiffusion(new CtxSansBase(),
                "a@b.fr; sms://0612345678;;A@B.fr ;ftp://hote/x;c@d.fr", new System.Collections.Generic.List<string> { "C@D.FR" });
            Assert.Equal("a@b.fr;sms://0612345678;ftp://hote/x", liste);
            // A null list and null exclusions give an empty string.
            Assert.Equal("", norroZo.IMail.MetierMsg.ParseListeDiffusion(new CtxSansBase(), null, null));
        }

        [Fact]
        public void UMessage_RelueDepuisLaFileXml()
        {
            norroZo.IMail.UMessage m = new norroZo.IMail.UMessage { Subject = "Sujet", BigBody = "<p>Corps</p>", TargetDirectory = "Alertes" };
            m.AddRecipients("lea; a@b.fr");
            m.Priority = RenviNex.Utilitaire.IMessage.IMailPriorities.High;
            // The XML is loaded through the RepQueuedWork base type and must come back as a
            // UMessage with its fields intact.
            norroZo.IMail.UMessage r = (norroZo.IMail.UMessage)SerializableXml<RepCommon.RepQueuedWork>.LoadFromXML(m.ToXml());
            Assert.Equal(new[] { "lea", "a@b.fr" }, r.Recipients);
            Assert.Equal("Sujet", r.Subject);
            Assert.Equal("Alertes", r.TargetDirectory);
            Assert.Equal(RenviNex.Utilitaire.IMessage.IMailPriorities.High, r.Priority);
        }

        [Fact]
        public void OpenLog_JournalDeTachePropreEtRattache()
        {
            logger.ULog log = new logger.ULog("Daemon");
            // With onlyIfNotExist true, the existing log of that name is returned.
            Assert.Same(log, log.OpenLog("Daemon", onlyIfNotExist: true, forcerInScopeOnly: true));
            // With onlyIfNotExist false, a separate task log with its own CtxId is opened.
            logger.ULog tache = log.OpenLog("Daemon", onlyIfNotExist: false, forcerInScopeOnly: true);
            Assert.NotSame(log, tache);
            Assert.NotEqual(log.CtxId, tache.CtxId);
            // This call, with both flags false, returns a log that shares the parent's CtxId.
            Assert.Equal(log.CtxId, log.OpenLog("Tache", false, false).CtxId);

            ProgressTraitment pt = new ProgressTraitment(log);
            // Inside the using block the scoped log is current; the next lines show that passing
            // true and then attaching to the parent log makes pt.Logs the parent again.
            using (pt.UseLog(tache))
                Assert.Same(tache, pt.Logs);
            pt.UseLog(tache, true);
            log.AttachTraitment(pt);
            Assert.Same(log, pt.Logs);
        }
    }
}
