using System;
using System.IO;
using DriverStandIn;

/// <summary>
/// Hosts joined to the example driver files, with lines (separated by ';') added to the file.
/// </summary>
internal static class Drivers
{
    public static Host Join(string name, string lines = "")
    {
        return new Host(Driver.Parse(File.ReadAllText(Path.Combine("drivers", name + ".txt")) + "\n" + lines.Replace(';', '\n')));
    }

    public static Host Read(string name, string lines = "")
    {
        var host = Join(name, lines);
        host.Read();
        return host;
    }

    public static string[] Lines(Driver driver)
    {
        return driver.ToString().Split(Environment.NewLine);
    }
}
