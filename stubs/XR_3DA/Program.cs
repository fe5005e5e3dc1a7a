// Stand-in for the game's XR_3DA.exe: the game itself is not part of this project. It only
// writes XR_3DA.started beside itself, so that one can see the installer started it.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XR_3DA.started");
        File.WriteAllText(file, "XR_3DA.exe started at " + DateTime.Now + Environment.NewLine);
        Console.WriteLine("XR_3DA.exe stand-in: the game was started.");
    }
}
