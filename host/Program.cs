// The start: loads the Title scene and reads commands from standard input (see README.md).
using System;
using System.Text;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        GameHost host = new GameHost(Console.Out);
        host.Start();
        host.Run(Console.In);
    }
}
