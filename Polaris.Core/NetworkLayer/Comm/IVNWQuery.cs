namespace NetworkLayer.Comm
{
    // Traitement d'une commande reçue par un VNWDaemon (le premier mot de VNWPacket.Command).
    public interface IVNWQuery
    {
        string Command { get; }

        VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query);
    }
}
