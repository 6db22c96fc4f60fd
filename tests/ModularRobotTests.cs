/*
 * Checks how ModularRobot turns a robot graph into modules. In process, it builds from a
 * RobotGraph and puts each child at its parent's connection site. Through the host, it skips nodes
 * whose parent or site is missing, removes modules that meet another or sit too low along with
 * their subtrees, and stops at 50 modules.
 */
using System.Collections.Generic;
using EvolvingModularRobots.Host;
using UnityEngine;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    public class ModularRobotTests : InProcessTest
    {
        [Fact]
        public void BuildsRobotFromGraphWithChildrenAtTheirConnectionSites()
        {
            // A single prefab, under the key Module, serves every node that names it.
            var prefabs = new Dictionary<string, Module> { ["Module"] = Prefabs.RobotModule("Module", 1f) };
            var go = new GameObject("ModularRobot");
            ModularRobot animat = go.AddComponent<ModularRobot>();
            string json = Graph(Node("root", "", "", "Module"), Node("a", "root", "0", "Module"), Node("b", "root", "1", "Module"));

            animat.Create(prefabs, new RobotGraph(prefabs, json));

            Assert.Equal(new[] { "root", "a", "b" }, animat.GetCreatedRobotComponents());
            Module root = animat.CreatedRobotParts["root"];
            // A child's parentConnectionSite must coincide with the parent's site of the node's
            // index: 0 for a, 1 for b.
            Assert.Equal(root.GetConnectionSite(0).position, animat.CreatedRobotParts["a"].parentConnectionSite.position);
            Assert.Equal(root.GetConnectionSite(1).position, animat.CreatedRobotParts["b"].parentConnectionSite.position);
        }

        [Fact]
        public void SkipsNodesWhoseParentOrConnectionSiteIsMissingWithTheirSubtrees()
        {
            // orphan names the parent ghost, which is never built. seven asks for site 7, and
            // afterSeven hangs off seven. So only root and a remain.
            string output = Run("Hello", "Scene:,1", "reset", "reset", Graph(Node("root", "", "", "Module"), Node("orphan", "ghost", "0", "Module"),
                Node("seven", "root", "7", "Module"), Node("afterSeven", "seven", "0", "Module"), Node("a", "root", "2", "Module")), "step 6");

            Assert.Equal(new[] { "root", "a" }, ModuleInformation(output));
        }

        [Fact]
        public void DestroysModulesThatMeetAnotherOrSitTooLowWithTheirSubtrees()
        {
            // first and second both take root's site 0, so the SmallModule is removed. low on site
            // 3 is removed with belowLow, which leaves two Module clones.
            string output = Run("Hello", "Scene:,1", "reset", "reset", Graph(Node("root", "", "", "Module"), Node("first", "root", "0", "Module"),
                Node("second", "root", "0", "SmallModule"), Node("low", "root", "3", "Module"), Node("belowLow", "low", "0", "Module")), "step 6", "show");

            Assert.Equal(new[] { "root", "first" }, ModuleInformation(output));
            Assert.Equal(2, Shown(output, "Module(Clone)").Length);
            Assert.Empty(Shown(output, "SmallModule(Clone)"));
        }

        [Fact]
        public void StopsAtTheMaximumNumberOfModules()
        {
            // A 60-node chain yields only 50 names in the module information.
            Assert.Equal(50, ModuleInformation(Run("Hello", "Scene:,1", "reset", "reset", Chain("Module", 60), "step 6")).Length);
        }
    }
}
