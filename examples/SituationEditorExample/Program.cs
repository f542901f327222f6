/*
 * Loads the situations from a ServerConfig.xml and opens the situationManagement dialog on them,
 * passing any further arguments as system situation types. On OK it prints each resulting
 * situation, then its sub-situations, both sorted by ID; nothing is written back to the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Talrator.EvraBex.Client.ServerConfiguration;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.SDKDriver;

// Usage: SituationEditorExample.exe <ServerConfig.xml> [system situation type ...]
class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: SituationEditorExample.exe <ServerConfig.xml> [system situation type ...]");
            return 2;
        }
        // A missing or unreadable file is logged to the console as well and yields default
        // settings, so the dialog still opens.
        ServerSettings settings = ServerSettings.Load(args[0], new LogHelperLog4Net(LogManager.GetLogger(typeof(Program)), true));
        List<ServerSettings.Situations> situations = Utilities.SituationsEnabledGenerator(settings.SituationsEnabled).ToList();

        var dialog = new situationManagement(situations, args.Skip(1).ToList());
        if (dialog.ShowDialog() != DialogResult.OK)
        {
            Console.WriteLine("Cancelled: nothing to save.");
            // Exit codes: 2 for bad usage, 1 for a cancelled dialog, 0 after printing.
            return 1;
        }
        foreach (var s in dialog.situations.OrderBy(x => x.ID))
        {
            Print("", s);
            // SubSituations can be null and is then treated as an empty list.
            foreach (var sub in (s.SubSituations ?? new List<ServerSettings.Situations>()).OrderBy(x => x.ID))
            {
                Print("    ", sub);
            }
        }
        return 0;
    }

    static void Print(string indent, ServerSettings.Situations s)
    {
        // Severity is printed as its AlarmSeverities name; a value outside 1 to 5 prints as the
        // plain number.
        Console.WriteLine("{0}{1,2} {2} | type {3} | override {4} | {5} | ack {6} | enabled {7}", indent, s.ID, s.Name, s.EventType,
            s.SystemSituationOverride ?? "-", (ServerSettings.AlarmSeverities)s.Severity, s.isACKNeeded, s.isEnabled);
    }
}
