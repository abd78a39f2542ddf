using System;

/// <summary>
/// Starts the game in the scene named on the command line (TitleScene by default) and takes a
/// player's commands from stdin; "help" lists them.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : "TitleScene");
        Console.WriteLine("Ready. Commands: click NAME | toggle NAME on|off | select NAME N | focus on|off | menu OBJECT ITEM | scene NAME | show | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            if (line == "quit")
            {
                break;
            }
            Console.Write(Host.Run(line));
        }
    }
}
