namespace NetworkLayer.Comm
{
    // Niveau de sécurité d'un travail, ordonné : Void < SanseCrypting < Crypting < Infected.
    public enum VNWCrypting
    {
        Void = 0,
        SanseCrypting = 1,
        Crypting = 2,
        Infected = 3
    }
}
