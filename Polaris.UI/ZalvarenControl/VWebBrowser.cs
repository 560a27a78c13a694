/*
 * Web browser control adding no members to the standard WebBrowser.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VWebBrowser : WebBrowser
    {
    }
}
