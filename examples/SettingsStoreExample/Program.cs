/*
 * Exercises SettingsStore from the command line: it loads and prints the stored connection
 * settings, overwrites them with the four arguments, saves and prints what SaveSettings returns,
 * then prints what a fresh load gives back.
 */
using System;
using Talrator.EvraBex.Client.DiagnositicsUtility;

// Usage: SettingsStoreExample.exe <server> <rpc port> <rms port> <user>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.WriteLine("usage: SettingsStoreExample.exe <server> <rpc port> <rms port> <user>");
            // Exit code 2 means a wrong argument count; 0 is returned whatever SaveSettings
            // reported.
            return 2;
        }
        SettingsStore settings = SettingsStore.LoadSettings();
        Print("loaded", settings);
        settings.Server = args[0];
        // The ports are assigned as the raw argument strings, with no parsing or range check here.
        settings.RPCPort = args[1];
        settings.RMSPort = args[2];
        settings.User = args[3];
        Console.WriteLine("saved: {0}", settings.SaveSettings());
        Print("loaded again", SettingsStore.LoadSettings());
        return 0;
    }

    static void Print(string what, SettingsStore s)
    {
        Console.WriteLine("{0}: Server={1} RPCPort={2} RMSPort={3} User={4}", what, s.Server, s.RPCPort, s.RMSPort, s.User);
    }
}
