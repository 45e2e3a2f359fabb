// Stand-in for the game client CarbonPlayerBeta.exe (a host program, not rebuilt):
// appends its arguments, one a line, then a separator line, to launches.txt in its working folder.
using System.IO;

internal static class Program
{
    private static void Main(string[] args) { File.AppendAllLines("launches.txt", args); File.AppendAllText("launches.txt", "--\n"); }
}
