/*
 * Serves one connected client of a VNWDaemon. Run reads packets from the client's stream in a
 * loop, hands each query to Daemon.Dispatch and writes the built response back, until the stream
 * ends or fails. Every write goes through SendPacket, whose lock keeps packets sent from different
 * threads from interleaving on the shared NetworkStream. However Run ends, the socket is closed
 * and the slot removes itself from its daemon.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    // Connexion d'un client au daemon : lit ses requêtes, les fait traiter et lui renvoie réponses et notices.
    public class VNWSlot
    {
        private static int _LastId = 0;

        /// <summary>
        /// Taken from a process-wide counter with Interlocked, so slots created at the same time
        /// still get distinct ids, starting at 1.
        /// </summary>
        public readonly int Id = Interlocked.Increment(ref _LastId);
        public readonly VNWDaemon Daemon;
        public readonly EndPoint RemoteEndPoint;
        public object Tag;                         // Session portée par le daemon concret

        private readonly TcpClient _Client;
        private readonly NetworkStream _Stream;
        private readonly object _WriteSync = new object();

        internal VNWSlot(VNWDaemon Daemon, TcpClient Client)
        {
            this.Daemon = Daemon;
            _Client = Client;
            _Stream = Client.GetStream();
            RemoteEndPoint = Client.Client.RemoteEndPoint;
        }

        public void SendPacket(ProgressTraitment Traitment, VNWPacket Packet)
        {
            if (Traitment != null)
                Traitment.CancelCheck();
            lock (_WriteSync)
            {
                Packet.Write(_Stream);
            }
        }

        internal void Run()
        {
            try
            {
                VNWPacket query;
                while ((query = VNWPacket.Read(_Stream)) != null)
                {
                    // Packets that are not queries are read and dropped without a reply.
                    if (query.Type != VNWPacket.PacketType.Query)
                        continue;
                    SendPacket(null, VNWPacket.BuildResponse(Daemon.Dispatch(this, query)));
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                // Le client s'est déconnecté
            }
            finally
            {
                Close();
                Daemon.RemoveSlot(this);
            }
        }

        public void Close()
        {
            _Client.Close();
        }
    }
}
