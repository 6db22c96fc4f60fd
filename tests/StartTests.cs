/*
 * Runs the host with trainer messages and checks its replies: the Hello handshake, a setting given
 * as a host argument, misc messages, scene choice on reset, building a robot from a graph, actions
 * that drive joints and colours with a reward, refused resets, and debug echoes. Replies meant for
 * the trainer carry the [Unity]: prefix.
 */
using System.Linq;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    /// <summary>
    /// The trainer's jobs, through the host's scenes.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// a takes root's site 0 and lands at z 1. The smaller b takes site 1 and lands at x 0.8.
        /// </summary>
        private static readonly string ThreeModules = Graph(Node("root", "", "", "Module"), Node("a", "root", "0", "Module"), Node("b", "root", "1", "SmallModule"));

        [Fact]
        public void AnswersHelloAndSendsNothingBeforeContact()
        {
            // The reset sent before Hello prints nothing, so the greeting is the first output
            // line.
            string output = Run("reset", "Hello");

            Assert.Equal("[Unity]:Hello, this is Unity, I am ready", output.Split('\n')[0]);
        }

        [Fact]
        public void AnEnumSettingIsSetByNameAndALineThatThrowsIsLoggedAndPassed()
        {
            (string output, string error) = RunReadingErrors(new[] { "debugMode=Full" }, "Scene", "Hello", "reset");

            // debugMode=Full is passed to the host as an argument. The bare Scene line throws
            // IndexOutOfRangeException into the error stream, yet Hello and reset are still
            // answered, and reset is echoed.
            Assert.Contains("IndexOutOfRangeException", error);
            Assert.Contains("[Unity]:Hello, this is Unity, I am ready", output);
            Assert.Contains("[Unity]:Received reset command", output);
        }

        [Fact]
        public void AnswersAMiscMessage()
        {
            Assert.Contains("[Unity]:Received a misc message. Nothing to do with it yet", Run("Hello", "What now"));
        }

        [Fact]
        public void LoadsTheChosenSceneOnReset()
        {
            string output = Run("Hello", "Scene:,2", "reset", "show");

            Assert.Contains("[Unity]:Setting scene number to 2", output);
            Assert.Contains("scene 2 SimsAnimat", output);
            Assert.Single(Shown(output, "SimsAnimat"));
        }

        [Fact]
        public void BuildsTheRobotFromTheGraphAndSendsItsModules()
        {
            string output = Run("Hello", "Scene:,1", "reset", "reset", ThreeModules, "step 6", "show");

            // The module information line lists node names in graph order.
            Assert.Contains("[Unity]:[Module Information],root,a,b\n", output);
            Assert.Equal(new[] { "(0.00, 1.00, 0.00)", "(0.00, 1.00, 1.00)" }, Shown(output, "Module(Clone)").Select(l => l.Substring(14, 18)));
            Assert.StartsWith("SmallModule(Clone) (0.80, 1.00, 0.00)", Shown(output, "SmallModule(Clone)").Single());
        }

        [Fact]
        public void ActionsDriveJointsAndColoursAndTheRewardIsTheRootDistance()
        {
            // Actions 0.2, 0.5 and -1 go to root, a and b. The controller's red is (action+1)/2
            // and its blue is one minus that: 0.2 gives 0.6 and 0.4, and -1 gives pure blue. The
            // joint angle is the action times 90, so 0.5 gives 45; root shows no joint.
            string output = Run("Hello", "Scene:,1", "reset", "reset", ThreeModules, "step 6", "step 3 0.2 0.5 -1", "show");

            Assert.EndsWith("reward 1.000", output.Split('\n').Last(l => l.StartsWith("reward")));
            string[] modules = Shown(output, "Module(Clone)").Concat(Shown(output, "SmallModule(Clone)")).ToArray();
            Assert.Contains("controller RGBA(0.600, 0.000, 0.400, 1.000)", modules[0]);
            Assert.Contains("controller RGBA(0.750, 0.000, 0.250, 1.000)", modules[1]);
            Assert.Contains("controller RGBA(0.000, 0.000, 1.000, 1.000)", modules[2]);
            Assert.Equal(new[] { "joint (45.0, 0.0, 0.0)", "joint (-90.0, 0.0, 0.0)" }, Shown(output, "Body").Where(l => l.Contains("joint")).Select(l => l.Substring(l.IndexOf("joint"))));
        }

        [Fact]
        public void ResetWithoutGraphOrWhileBuildingIsRefused()
        {
            // The third reset comes before any graph and is refused as already resetting. After
            // five steps with no graph, no robot is built.
            string output = Run("Hello", "Scene:,1", "reset", "reset", "reset", "step 5");

            Assert.Contains("[Unity]:Already resetting! Waiting for environment to load.", output);
            Assert.Contains("[Unity]:Cannot create a robot since the robotgraph is empty", output);
        }

        [Fact]
        public void DebugModeEchoesMessagesAndReportsTheSteps()
        {
            // Debug,1 turns on the echoes. The junk line after the graph fails graph creation,
            // while the robot from the earlier graph is still built.
            string output = Run("Hello", "Debug,1", "Scene:,1", "reset", "reset", ThreeModules, "not a graph root", "step 6");

            Assert.Contains("[Unity]:Debug mode will be set to 1", output);
            Assert.Contains("[Unity]:received Scene:,1", output);
            Assert.Contains("[Unity]:Received reset command", output);
            Assert.Contains("[Unity]:Successful graph generation.", output);
            Assert.Contains("[Unity]:Failed to create graph from input string", output);
            Assert.Contains("[Unity]:Successfully created robot", output);
        }
    }
}
