namespace TemplateObjet
{
    // Marque un contexte d'exécution métier (RenviNex.ContexteMetier).
    public interface IContexteMetier
    {
    }
}
