// Stand-in for the Android platform and the phone: `dotnet run --project stubs/Host -- LandaRia`
// (or WelmeVik) [--portal URL] [--data FOLDER], then typed commands on standard input.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string head = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "LandaRia";
            string portal = Option(args, "--portal");
            // --marker ends each answer with a line "<<end>>", for programs that drive the host.
            string marker = Array.IndexOf(args, "--marker") >= 0 ? "<<end>>\n" : string.Empty;
            string data = Option(args, "--data") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norsalix-host", head);
            await using (var session = await HostSession.StartAsync(head, portal, data))
            {
                Console.WriteLine("portal " + session.PortalUrl + ", data " + data);
                Console.Write(session.Run("show") + marker);
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    Console.WriteLine("> " + line);
                    string output = session.Run(line);
                    if (!string.IsNullOrEmpty(output))
                    {
                        Console.Write(output.EndsWith("\n") ? output : output + "\n");
                    }
                    Console.Write(marker);
                }
            }
            return 0;
        }

        private static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
