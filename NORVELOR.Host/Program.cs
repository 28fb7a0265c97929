using System;

namespace NORVELOR.Host
{
    /// <summary>
    /// Runs the app on the text screen: commands from standard input, screens to standard output.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MainActivity.Start().Run(Console.In, Console.Out);
        }
    }
}
