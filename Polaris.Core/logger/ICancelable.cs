namespace logger
{
    // Traitement que l'on peut interrompre : CancelCheck lève une OperationCanceledException s'il a été annulé.
    public interface ICancelable
    {
        void CancelCheck();
    }
}
