using DesignProgress;

namespace PlugIns.Addons
{
    /// <summary>
    /// Sent to add-ons before the data loads, then after.
    /// </summary>
    public enum PluginMessage
    {
        LOADDATA,
        LOADEDDATA
    }

    // Add-on d'une fenêtre qui reçoit ses messages (chargement des données, données chargées) et peut y répondre.
    public interface IPluginSupportMessage
    {
        /// <summary>
        /// The returned object is the add-on's answer.
        /// </summary>
        object GetPluginParentMessage(Traitment Traitment, object Sender, PluginMessage Message, object Data);
    }
}
