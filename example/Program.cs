// The host's part: starts the title scene and plays the commands typed on standard input.
using System;

public static class Program
{
    public static void Main()
    {
        var host = new Host();
        host.Start();
        string line;
        while ((line = Console.ReadLine()) != null && host.Run(line))
        {
        }
    }
}
