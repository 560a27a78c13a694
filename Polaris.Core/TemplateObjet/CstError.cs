namespace TemplateObjet
{
    // Codes d'erreur génériques (UEG_Exception).
    public enum CstError
    {
        ERR_UNKNOW = 0x1000000,
        BAL_ERR_TABLEINCONNUE = 0x1000001
    }
}
