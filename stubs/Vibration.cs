// Stand-in for the Vibration device plugin: there is no device here, so it prints how long the
// device would vibrate.
using System;

public static class Vibration
{
    public static void Vibrate(long milliseconds)
    {
        Console.WriteLine("Vibrate " + milliseconds + " ms");
    }
}
