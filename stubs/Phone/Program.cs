// The phone stand-in's program: starts the app as the phone does, prints the screen, then takes
// one typed command a line from standard input and prints the screen after each (see README).
using System;

namespace PhoneStandIn
{
    public static class Program
    {
        public static void Main()
        {
            using (var phone = Phone.Start())
            {
                Console.WriteLine(phone.Screen);
                Console.WriteLine("commands: " + Phone.Commands);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    if (Console.IsInputRedirected)
                    {
                        Console.WriteLine("> " + line);
                    }
                    if (line == "quit")
                    {
                        break;
                    }
                    Console.WriteLine(phone.Run(line));
                    Console.WriteLine();
                }
            }
        }
    }
}
