using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvolvingModularRobots.Tests
{
    /// <summary>
    /// Runs the host as a new user does, in a process of its own (the program keeps its singletons
    /// in statics), and gives back what it printed.
    /// </summary>
    public static class HostProcess
    {
        public static string Run(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "EvolvingModularRobots.Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Directory.CreateTempSubdirectory().FullName
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(string.Join("\n", lines) + "\n");
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "the host did not finish");
                Assert.True(error.Result.Length == 0, error.Result);
                return output;
            }
        }

        /// <summary>
        /// The lines of a show that start with this name (after the indentation).
        /// </summary>
        public static string[] Shown(string output, string name)
        {
            return output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(name + " ")).ToArray();
        }

        /// <summary>
        /// A graph in the trainer's format from (name, parent, site, type) nodes.
        /// </summary>
        public static string Graph(params (string name, string parent, string site, string type)[] nodes)
        {
            return "{\"nodes\":[" + string.Join(",", nodes.Select(n =>
                $"{{\"name\":\"{n.name}\",\"parent\":\"{n.parent}\",\"connection_site\":\"{n.site}\",\"type\":\"{n.type}\",\"euler_angles\":[0,0,0],\"scale\":[1,1,1],\"rgb\":[1,0,0]}}")) + "]}";
        }
    }
}
