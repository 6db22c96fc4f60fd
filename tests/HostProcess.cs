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
            return RunWith(new string[0], lines);
        }

        /// <summary>
        /// Runs the host with these settings of scene 0's GameManager (its arguments).
        /// </summary>
        public static string RunWith(string[] gameManagerSettings, params string[] lines)
        {
            (string output, string error) = RunReadingErrors(gameManagerSettings, lines);
            Assert.DoesNotContain("Exception", error);
            return output;
        }

        /// <summary>
        /// Runs the host and gives back its standard output and standard error.
        /// </summary>
        public static (string output, string error) RunReadingErrors(string[] gameManagerSettings, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "EvolvingModularRobots.Host.dll") }.Concat(gameManagerSettings))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(string.Join("\n", lines) + "\n");
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "the host did not finish");
                return (output, error.Result);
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
        /// A node of a graph in the trainer's format.
        /// </summary>
        public static string Node(string name, string parent, string site, string type, string eulerAngles = "0,0,0", string scale = "1,1,1")
        {
            return $"{{\"name\":\"{name}\",\"parent\":\"{parent}\",\"connection_site\":\"{site}\",\"type\":\"{type}\",\"euler_angles\":[{eulerAngles}],\"scale\":[{scale}],\"rgb\":[1,0,0]}}";
        }

        public static string Graph(params string[] nodes)
        {
            return "{\"nodes\":[" + string.Join(",", nodes) + "]}";
        }

        /// <summary>
        /// A root and length - 1 nodes, each on site 0 of the one before.
        /// </summary>
        public static string Chain(string type, int length)
        {
            return Graph(Enumerable.Range(0, length).Select(i => Node(i == 0 ? "root" : "n" + i, i == 0 ? "" : i == 1 ? "root" : "n" + (i - 1), i == 0 ? "" : "0", type)).ToArray());
        }

        /// <summary>
        /// The names that [Module Information] sends back.
        /// </summary>
        public static string[] ModuleInformation(string output)
        {
            return output.Split('\n').Single(l => l.StartsWith("[Unity]:[Module Information]")).Split(',').Skip(1).ToArray();
        }

        /// <summary>
        /// The JSON recording that Done sends back.
        /// </summary>
        public static string SentRecording(string output)
        {
            return output.Split('\n').Single(l => l.StartsWith("[Unity]:This is the [json recording],")).Substring(37);
        }
    }

    /// <summary>
    /// A test that makes objects in this process: they are all destroyed when it ends, so that the
    /// singletons of the next test are its own.
    /// </summary>
    public abstract class InProcessTest : IDisposable
    {
        public void Dispose()
        {
            foreach (UnityEngine.Transform t in UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>().Where(t => t.parent == null))
            {
                UnityEngine.Object.Destroy(t.gameObject);
            }
            UnityEngine.Player.Frame();
        }
    }
}
