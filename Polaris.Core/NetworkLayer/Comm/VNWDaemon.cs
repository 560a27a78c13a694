/*
 * Listen starts a TcpListener and a background accept thread. Each accepted connection becomes a
 * VNWSlot run on its own background thread and kept in _Slots under a lock on that list. Dispatch
 * sends a packet to the handler for its verb and turns each outcome into a response. Stop closes
 * the listener, ending the accept loop, then closes the slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RepClient;

namespace NetworkLayer.Comm
{
    // Serveur VNW : écoute en TCP, un VNWSlot par client, chaque requête part vers le IVNWQuery de sa commande.
    public class VNWDaemon
    {
        private readonly Dictionary<string, IVNWQuery> _Queries = new Dictionary<string, IVNWQuery>(StringComparer.OrdinalIgnoreCase);
        private readonly List<VNWSlot> _Slots = new List<VNWSlot>();
        private TcpListener _Listener;

        public string TmpPath = Path.Combine(Path.GetTempPath(), "polaris");

        public VNWDaemon(IVNWQuery[] Queries)
        {
            // Keys ignore case; a later handler with the same Command replaces the earlier one,
            // and null registers none.
            foreach (IVNWQuery query in Queries ?? new IVNWQuery[0])
                _Queries[query.Command] = query;
        }

        public VNWSlot[] Slots
        {
            // A copy is returned, so callers, Stop included, can loop while slots are removed from
            // the list.
            get { lock (_Slots) return _Slots.ToArray(); }
        }

        public int ListeningPort
        {
            // 0 when not listening; after Listen(0), gives the port the system chose.
            get { return _Listener == null ? 0 : ((IPEndPoint)_Listener.LocalEndpoint).Port; }
        }

        // Écoute sur Address:Port (127.0.0.1 par défaut ; Port 0 = port libre choisi par le système).
        public void Listen(int Port, IPAddress Address = null)
        {
            _Listener = new TcpListener(Address ?? IPAddress.Loopback, Port);
            _Listener.Start();
            // The loop keeps its own reference, so Stop setting _Listener to null does not affect
            // it.
            TcpListener listener = _Listener;
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "VNWDaemon:" + Port }.Start();
        }

        public void Stop()
        {
            if (_Listener != null)
                _Listener.Stop();
            _Listener = null;
            foreach (VNWSlot slot in Slots)
                slot.Close();
        }

        private void AcceptLoop(TcpListener Listener)
        {
            try
            {
                while (true)
                {
                    VNWSlot slot = new VNWSlot(this, Listener.AcceptTcpClient());
                    lock (_Slots)
                        _Slots.Add(slot);
                    new Thread(slot.Run) { IsBackground = true, Name = "VNWSlot:" + slot.Id }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // Arrêt de l'écoute
            }
        }

        internal void RemoveSlot(VNWSlot Slot)
        {
            lock (_Slots)
                _Slots.Remove(Slot);
        }

        protected internal virtual VNWInfoResponse Dispatch(VNWSlot Slot, VNWPacket Query)
        {
            IVNWQuery handler;
            // An unknown verb gives CommandeInconnue; a null handler result gives TraitementOk
            // with empty text; a handler exception becomes TraitementErreur carrying the error as
            // XML.
            if (!_Queries.TryGetValue(Query.Verb, out handler))
                return new RepMessage(RepMessage.CodeRéponse.CommandeInconnue, "Commande inconnue : " + Query.Verb);
            try
            {
                return handler.Execute(Slot, Query) ?? new RepMessage(RepMessage.CodeRéponse.TraitementOk, "");
            }
            catch (Exception ex)
            {
                return new RepMessage(RepMessage.CodeRéponse.TraitementErreur, new RepError(ex).ToXml());
            }
        }

        // Nom complet d'un nouveau fichier temporaire unique dans TmpPath (le fichier n'est pas créé).
        public string GetNewTmpFilename()
        {
            Directory.CreateDirectory(TmpPath);
            // The name is a 14-digit UTC timestamp, a dash, 32 hex digits of a new GUID and .tmp.
            return Path.Combine(TmpPath, DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N") + ".tmp");
        }
    }
}
