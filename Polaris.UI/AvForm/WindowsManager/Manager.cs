using System.Windows.Forms;

namespace AvForm
{
    public static class WindowsManager
    {
        // La fenêtre principale du programme, propriétaire par défaut des autres fenêtres.
        public static class Manager
        {
            public static Form MainWindow { get; set; }
        }
    }
}
