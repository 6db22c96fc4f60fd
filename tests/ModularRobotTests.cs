using System.Collections.Generic;
using EvolvingModularRobots.Host;
using UnityEngine;
using Xunit;

namespace EvolvingModularRobots.Tests
{
    public class ModularRobotTests
    {
        [Fact]
        public void BuildsRobotFromGraphWithChildrenAtTheirConnectionSites()
        {
            var prefabs = new Dictionary<string, Module> { ["Module"] = Prefabs.RobotModule("Module", 1f) };
            var go = new GameObject("ModularRobot");
            ModularRobot animat = go.AddComponent<ModularRobot>();
            string json = HostProcess.Graph(("root", "", "", "Module"), ("a", "root", "0", "Module"), ("b", "root", "1", "Module"));

            animat.Create(prefabs, new RobotGraph(prefabs, json));

            Assert.Equal(new[] { "root", "a", "b" }, animat.GetCreatedRobotComponents());
            Module root = animat.CreatedRobotParts["root"];
            Assert.Equal(root.GetConnectionSite(0).position, animat.CreatedRobotParts["a"].parentConnectionSite.position);
            Assert.Equal(root.GetConnectionSite(1).position, animat.CreatedRobotParts["b"].parentConnectionSite.position);
            Object.Destroy(go);
            Player.Frame();
        }
    }
}
