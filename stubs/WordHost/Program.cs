// The start of the add-in here: WordHost stands in for Word and the Office runtime. It reads one
// command a line from standard input and hands each to the UI thread; see Host.Commands.
using System;

namespace WordHost
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Host(Console.Out);
            Console.WriteLine("WordHost ready. Commands: " + Host.Commands);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    host.Run(line.Trim());
                }
                if (line.Trim() == "quit")
                {
                    break;
                }
            }
        }
    }
}
