/*
 * Dispatches a command-line verb. "inflate" decompresses one file into another. "read", "save" and
 * "load" build a Host around a driver parsed from a text file: read prints the view model, save
 * also writes the feature data as XML, and load applies an XML file and rewrites the driver file.
 * Exits with 0 on success, 1 when errors were collected and 2 on bad usage.
 */
using System;
using System.IO;
using DriverStandIn;

/// <summary>
/// Reads, saves and loads a driver's line switch settings, and decompresses files.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // A missing first argument leaves command null, which matches no verb and ends at the
        // usage message.
        string command = args.Length > 0 ? args[0] : null;
        if (command == "inflate" && args.Length == 3)
        {
            using (var input = File.OpenRead(args[1]))
            using (var output = File.Create(args[2]))
            {
                Inflater.Decompress(input, output);
            }
            return 0;
        }

        if ((command == "read" && args.Length == 2) || ((command == "save" || command == "load") && args.Length == 3))
        {
            var host = new Host(Driver.Parse(File.ReadAllText(args[1])));
            if (command == "load")
            {
                host.Load(Host.LoadFile(args[2]));
                // Runs whether or not Load accepted the data, writing back the driver text as it
                // then stands.
                File.WriteAllText(args[1], host.Driver.ToString());
                Console.Write(host.Driver);
            }
            else
            {
                host.Read();
                Print(host);
                if (command == "save" && host.Errors.Count == 0)
                {
                    var data = host.Files.GetFeatureData(true);
                    // Checked again because the handler's ErrorMessage event, wired in Host, can
                    // add to Errors during GetFeatureData.
                    if (host.Errors.Count == 0)
                    {
                        Host.SaveFile(data, args[2]);
                    }
                }
            }
            host.Errors.ForEach(Console.Error.WriteLine);
            return host.Errors.Count == 0 ? 0 : 1;
        }

        Console.Error.WriteLine("usage: LineSwitchExample read DRIVER | save DRIVER FILE | load DRIVER FILE | inflate IN OUT");
        return 2;
    }

    private static void Print(Host host)
    {
        var model = host.ViewModel;
        Console.WriteLine($"{model.ReadableName}, feature version {model.FeatureVersion}");
        if (model.HasEnabled)
        {
            Console.WriteLine($"Enabled = {model.FeatureEnabled}");
        }
        foreach (var parameter in model.Parameters.Values)
        {
            // TrimEnd drops the trailing space when Unit is null or empty.
            Console.WriteLine($"{parameter.Name} = {parameter} {parameter.Unit}".TrimEnd());
        }
    }
}
