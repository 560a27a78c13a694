namespace logger
{
    // Classe importée par « using static logger.SimpleLogHelper » dans les instructions de RenviNex, qui n'en appellent aucun membre.
    public static class SimpleLogHelper
    {
    }
}
