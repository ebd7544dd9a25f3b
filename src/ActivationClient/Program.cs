/*
 * Starts the Windows Forms app: initializes configuration, runs a launcher step, then shows the
 * default form.
 */
namespace ActivationClient;



using System;
using System.Text.Json;
using System.Windows.Forms;



internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        global::App.Serialization.Launcher.Start();
        Application.Run(AppFactory.CreateDefault());
    }
}
