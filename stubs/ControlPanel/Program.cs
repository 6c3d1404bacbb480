// Stand-in for "Evtator Control Panel.exe", the engine app the tray opens (Open Control Panel, double-click,
// a second tray start): an empty window with its title.
using System;
using System.Windows.Forms;

namespace ControlPanel
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form { Text = "Evtator Control Panel" });
        }
    }
}
