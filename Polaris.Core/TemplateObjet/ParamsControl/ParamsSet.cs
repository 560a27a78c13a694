namespace TemplateObjet.ParamsControl
{
    // Jeu de paramètres d'un service (RenviNex le rend par ContexteMetier.ParamsSet) ; RenviNex n'en lit aucun membre.
    public class ParamsSet
    {
    }
}
