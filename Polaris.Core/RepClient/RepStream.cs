/*
 * Connects on the first Send and keeps that connection for later sends; the lock allows only one
 * request in flight at a time. Send writes the packet, then polls the socket every 0.2 s while
 * checking for cancellation and the deadline. It reads packets until a Response arrives and
 * returns it as a RepMessage. Any failure closes the connection, so the next Send reconnects.
 */
using System;
using System.IO;
using System.Net.Sockets;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepClient
{
    // Client TCP d'un service de réplication : envoie une requête et attend sa réponse (les notices reçues entre-temps prolongent l'attente).
    public class RepStream : IDisposable
    {
        public readonly string Host;
        public readonly int Port;
        public int Timeout = 300000;                // ms sans réponse ni notice

        private TcpClient _Client;
        private NetworkStream _Stream;
        private readonly object _Sync = new object();

        public RepStream(string Host, int Port)
        {
            this.Host = string.IsNullOrEmpty(Host) ? "127.0.0.1" : Host;
            this.Port = Port;
        }

        public RepMessage Send(ProgressTraitment Traitment, VNWPacket Packet)
        {
            lock (_Sync)
            {
                try
                {
                    if (_Client == null)
                    {
                        _Client = new TcpClient();
                        _Client.Connect(Host, Port);
                        _Stream = _Client.GetStream();
                    }
                    Packet.Write(_Stream);
                    while (true)
                    {
                        // The deadline restarts after each packet is read, so every non-response
                        // packet grants another full Timeout. With the default 300000 ms, a
                        // service sending a notice every minute never times out.
                        DateTime limit = DateTime.UtcNow.AddMilliseconds(Timeout);
                        // Poll takes microseconds, so 200000 is 0.2 s. A null from Read afterwards
                        // is reported as the service closing the connection.
                        while (!_Client.Client.Poll(200000, SelectMode.SelectRead))
                        {
                            if (Traitment != null)
                                Traitment.CancelCheck();
                            if (DateTime.UtcNow > limit)
                                throw new TimeoutException(string.Format("Pas de réponse du service {0}:{1} à {2}", Host, Port, Packet.Command));
                        }
                        VNWPacket answer = VNWPacket.Read(_Stream);
                        if (answer == null)
                            throw new IOException(string.Format("Connexion fermée par le service {0}:{1}", Host, Port));
                        if (answer.Type == VNWPacket.PacketType.Response)
                            return new RepMessage((RepMessage.CodeRéponse)answer.Code, answer.Data);
                    }
                }
                catch
                {
                    Close();
                    throw;
                }
            }
        }

        public void Close()
        {
            if (_Client != null)
                _Client.Close();
            _Client = null;
            _Stream = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
