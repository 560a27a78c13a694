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
            public CtxSansBase() : base(new ProgressTraitment(), null, null, new Rights(false), true, "", 0, new IOLicence.IOLicence(), "", false, false, 0, false, "", false) { }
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
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/commapi/commapi.py");
            if (!File.Exists(stub))
                stub = "/work/main/stubs/commapi/commapi.py";
            using (Process p = Process.Start(new ProcessStartInfo("python3", stub + " --port " + port) { UseShellExecute = false }))
            {
                try
                {
                    SendSMS.CommApiUrl = "http://127.0.0.1:" + port;
                    CtxSansBase ctx = new CtxSansBase();
                    SendSMS sms = null;
                    for (int i = 0; i < 50 && sms == null; i++)
                    {
                        try { sms = new SendSMS(ctx); sms.GetSoldeSMS(ctx); }
                        catch (WebException) { sms = null; System.Threading.Thread.Sleep(100); }
                    }
                    Assert.Equal(0, sms.GetSoldeSMS(ctx));
                    Exception e = Assert.ThrowsAny<Exception>(() => sms.SetEnvoiPublicPostage(ctx, "Promo", "Soldes à -20%", new System.Text.StringBuilder("0612345678\n0698765432\n"), true));
                    Assert.Contains("insuffisant", e.Message);

                    using (WebClient wc = new WebClient())
                        wc.UploadString("http://127.0.0.1:" + port + "/test/credit", "login=&credit=5");
                    SendSMS.Travail t = sms.SetEnvoiPublicPostage(ctx, "Promo", "Soldes à -20%", new System.Text.StringBuilder("0612345678\n0698765432\n"), true);
                    Assert.Equal(SendSMS.StatutTravail.Termine, t.statut);
                    Assert.Equal(2, t.cpt_total_envoi);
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
            Rights profil = Rights.FromString("ENVOIE_SMS, GestionPub", false);
            profil.LogicalOr(Rights.FromString(((long)CSTRights.Desabo).ToString(), false));
            Assert.True(profil.ContainsAll(CSTRights.ENVOIE_SMS | CSTRights.Desabo));

            Rights sansLicence = Rights.FromString("*", false);
            sansLicence.LogicalAnd(OriginalToken.GetMasterRights(null, TokenKind.GESTION));
            Assert.Equal(CSTRights.Aucun, sansLicence.Masque);

            profil.LogicalAnd(OriginalToken.GetMasterRights(new IOLicence.IOLicence { Droits = CSTRights.ENVOIE_SMS }, TokenKind.GESTION));
            Assert.Equal(CSTRights.ENVOIE_SMS, profil.Masque);
        }

        [Fact]
        public void Vignette_TientDansLaTailleSansAgrandir()
        {
            string src = Path.GetTempFileName() + ".png", dst = Path.GetTempFileName() + ".png";
            using (Bitmap b = new Bitmap(400, 200))
                b.Save(src, System.Drawing.Imaging.ImageFormat.Png);
            EmbeddedHttpServer.Core.HttpResource.BuildThumbnail(src, dst, new Size(128, 128));
            using (Image i = Image.FromFile(dst))
                Assert.Equal(new Size(128, 64), i.Size);
            EmbeddedHttpServer.Core.HttpResource.BuildThumbnail(src, dst, new Size(1024, 1024));
            using (Image i = Image.FromFile(dst))
                Assert.Equal(new Size(400, 200), i.Size);
        }
    }
}
