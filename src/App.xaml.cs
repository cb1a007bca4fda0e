/*
 * Starts the WPF app while holding a data lock from startup until exit, and sends any unhandled
 * UI-thread exception to a local error.log. With "--smoke <dir>" as the first two arguments, data
 * goes to an isolated folder under that directory, message boxes are skipped, and the window runs
 * its smoke routine, reporting results by exit code and SMOKE-FAIL.txt.
 */
using System;
using System.IO;
using System.Windows;
using VelreRa.Services;
namespace VelreRa;
public partial class App : Application
{
    /// <summary>
    /// Set once in OnStartup and released in OnExit; stays null if acquiring the lock failed.
    /// </summary>
    IDisposable? dataLock;
    protected override void OnExit(ExitEventArgs e) { dataLock?.Dispose(); base.OnExit(e); }
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var smoke = e.Args.Length >= 2 && e.Args[0] == "--smoke";
        if (smoke) Environment.SetEnvironmentVariable("RENVIRIO_TYPING_DATA", Path.Combine(Path.GetFullPath(e.Args[1]), "isolated-data"));
        // A lock failure exits with code 3, apart from 1 for crashes or window errors, 2 for smoke
        // failure and 0 for smoke success.
        try { dataLock = StorageService.AcquireDataLock(); }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        { if (!smoke) MessageBox.Show("VelreRa is already open, or its data folder is unavailable. Use the existing window, or close it before opening another copy.", "VelreRa"); Shutdown(3); return; }
        DispatcherUnhandledException += (_, a) =>
        {
            try { Directory.CreateDirectory(StorageService.DataFolder); File.AppendAllText(Path.Combine(StorageService.DataFolder, "error.log"), DateTime.Now + "\n" + a.Exception + "\n"); } catch (IOException) { }
            if (!smoke) MessageBox.Show("VelreRa encountered a problem. Your saved data is preserved. Details are in the local error.log.\n\n" + a.Exception.Message, "VelreRa");
            // Handling the exception stops WPF's default crash, but the app still shuts down with
            // code 1.
            a.Handled = true; Shutdown(1);
        };
        try
        {
            var window = new MainWindow();
            MainWindow = window;
            if (smoke) window.Loaded += async (_, _) =>
            { try { await window.RunSmoke(Path.GetFullPath(e.Args[1])); Shutdown(0); } catch (Exception ex) { File.WriteAllText(Path.Combine(Path.GetFullPath(e.Args[1]), "SMOKE-FAIL.txt"), ex.ToString()); Shutdown(2); } };
            window.Show();
        }
        catch (Exception ex)
        {
            if (smoke) { Directory.CreateDirectory(e.Args[1]); File.WriteAllText(Path.Combine(e.Args[1], "SMOKE-FAIL.txt"), ex.ToString()); }
            else MessageBox.Show("Could not open the academy: " + ex.Message);
            Shutdown(1);
        }
    }
}
