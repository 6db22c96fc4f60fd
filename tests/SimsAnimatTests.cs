/*
 * Checks the SimsAnimat scene, number 2, whose graph nodes also carry angles and a scale. Parts
 * are built with those, and parts below a minimum height are dropped with their subtrees. Actions
 * turn the joints of each part and colour its controller, the reward is the root fitness, and the
 * 50-module limit counts each part once.
 */
using System.Linq;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    public class SimsAnimatTests
    {
        /// <summary>
        /// The fifth and sixth Node arguments are angles and scale. tilted is turned 135 degrees
        /// about x; under it, lower is kept while sunk and underSunk are dropped.
        /// </summary>
        private static readonly string Parts = Graph(Node("root", "", "", "CubePrefab"), Node("a", "root", "0", "CubePrefab", "0,45,0", "1,2,1"),
            Node("b", "a", "0", "CubePrefab", "30,0,0", "0.5,0.5,0.5"), Node("tilted", "root", "0", "CubePrefab", "135,0,0"), Node("lower", "tilted", "0", "CubePrefab"), Node("sunk", "lower", "0", "CubePrefab"),
            Node("underSunk", "sunk", "0", "CubePrefab"));

        [Fact]
        public void BuildsPartsWithTheirScalesAndAnglesAndDropsThoseBelowTheMinimumHeight()
        {
            string output = Run("Hello", "Scene:,2", "reset", "reset", Parts, "step 6", "show");

            // Module information lists nodes in this order: root's children a and tilted come
            // before b and lower.
            Assert.Equal(new[] { "root", "a", "tilted", "b", "lower" }, ModuleInformation(output));
            string[] parts = Shown(output, "CubePrefab(Clone)");
            Assert.Equal(5, parts.Length);
            Assert.Contains("(0.00, 2.50, 0.00) rotation (0.0, 45.0, 0.0) scale (1.00, 2.00, 1.00)", parts[1]);
            // b's rotation joins its own 30 degree pitch to a's 45 degree yaw, and its scale stays
            // 0.5.
            Assert.Contains("(0.35, 3.37, 0.35) rotation (30.0, 45.0, 0.0) scale (0.50, 0.50, 0.50)", parts[3]);
        }

        [Fact]
        public void ActionsTurnEveryJointOfTheirPartAndTheRewardIsTheRootFitness()
        {
            // Actions 0, 1 and -1 go to root, a and tilted. a's joint turns to 90 and tilted's to
            // -90, b and lower stay at 0, and a's controller turns full red.
            string output = Run("Hello", "Scene:,2", "reset", "reset", Parts, "step 6", "step 3 0 1 -1", "show");

            Assert.Equal("reward 1.500", output.Split('\n').Last(l => l.StartsWith("reward")));
            Assert.Equal(new[] { "joint (90.0, 0.0, 0.0)", "joint (-90.0, 0.0, 0.0)", "joint (0.0, 0.0, 0.0)", "joint (0.0, 0.0, 0.0)" },
                Shown(output, "Body").Where(l => l.Contains("joint")).Select(l => l.Substring(l.IndexOf("joint"))));
            Assert.Contains("controller RGBA(1.000, 0.000, 0.000, 1.000)", Shown(output, "CubePrefab(Clone)")[1]);
        }

        [Fact]
        public void CountsEachPartOnceTowardTheMaximumNumberOfModules()
        {
            Assert.Equal(50, ModuleInformation(Run("Hello", "Scene:,2", "reset", "reset", Chain("CubePrefab", 60), "step 6")).Length);
        }
    }
}
