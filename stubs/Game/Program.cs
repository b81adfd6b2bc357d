// Stand-in for the game program: the executable that starts the game and reads typed commands
// from standard input, one a line, until the input ends.
using System;

namespace GameHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string language = "English";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--language") language = args[i + 1];
            }
            using (var session = new GameSession(Console.Out, language))
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    session.Execute(line);
                }
            }
            return 0;
        }
    }
}
