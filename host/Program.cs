// The host's start: `dotnet run --project host`, then commands on standard input (see README).
using System;

public static class Program
{
    public static int Main()
    {
        var host = new GameHost(Console.Out);
        host.Start();
        host.Run(Console.In);
        return 0;
    }
}
