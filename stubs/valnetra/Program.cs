// Stand-in for the app that the launcher's bundle carries, which is not part of this project.
// It names the folder it was started in, so a run shows where the launcher started it.
using System;

internal class Program
{
    private static void Main()
    {
        Console.WriteLine("valnetra started in " + Environment.CurrentDirectory);
    }
}
