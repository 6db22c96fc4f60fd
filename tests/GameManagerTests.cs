/*
 * Each host test starts the host in a process of its own through HostProcess and feeds it the
 * given lines. It reads back the module names from the [Module Information] line. RunWith fails
 * the test if anything the host wrote to standard error contains "Exception". The last test
 * instead calls RobotGraph directly in this process.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    /// <summary>
    /// GameManager's inspector switches and debug call, from the scene.
    /// </summary>
    public class GameManagerTests
    {
        [Fact]
        public void CreateTestRobotBuildsARandomRobotWithoutTheTrainersGraph()
        {
            // Only the first name is asserted, because the rest of the robot is not fixed by the
            // input.
            string output = RunWith(new[] { "createTestRobot" }, "Hello", "Scene:,1", "reset", "reset", "step 6");

            Assert.Equal("root", ModuleInformation(output)[0]);
        }

        [Fact]
        public void LoadIndividualReadsTheGraphFromItsFile()
        {
            // A new temporary folder each run keeps separate runs from reading each other's file;
            // Chain("Module", 3) writes root, n1 on root and n2 on n1.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "individual.json");
            File.WriteAllText(path, Chain("Module", 3));

            string output = RunWith(new[] { "loadIndividual", "individualFilePath=" + path }, "Hello", "Scene:,1", "reset", "reset", "step 6");

            Assert.Equal(new[] { "root", "n1", "n2" }, ModuleInformation(output));
        }

        [Fact]
        public void CreateRobotInstantlyBuildsTheRobotAtOnce()
        {
            string output = Run("Hello", "Scene:,1", "reset", Chain("Module", 3), "click CreateRobotInstantly");

            Assert.Equal(new[] { "root", "n1", "n2" }, ModuleInformation(output));
        }

        [Fact]
        public void InterpretJsonBlueprintReadsTheNodes()
        {
            string json = Chain("Module", 3);

            // The dictionary passed in is empty and the same JSON is given to both the constructor
            // and the call; only the node names of the result are checked.
            Blueprint blueprint = new RobotGraph(new Dictionary<string, Module>(), json).InterpretJsonBlueprint(json);

            Assert.Equal(new[] { "root", "n1", "n2" }, blueprint.nodes.Select(n => n.name));
        }
    }
}
