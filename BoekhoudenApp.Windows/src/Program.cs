/*
 * Starts the WPF application with the main window on an STA thread.
 */
using System.Windows;

namespace BoekhoudenApp.Windows;

public static class Program
{
    [STAThread]
    public static void Main() => new Application().Run(new MainWindow());
}
