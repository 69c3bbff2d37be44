using System;

// The start: plays the part of the Unity player for the game (the start issue fills it in).
public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("The start arrives with its own issue.");
        return 0;
    }
}
