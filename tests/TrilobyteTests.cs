/*
 * Checks the Trilobyte scene, number 3. A graph of four Segment nodes builds one head, four
 * segments and one tail, and the actions drive each segment with five values. In process, a
 * one-segment Paleobot's head sensor gives nine readings, which mark a box ahead within its range.
 */
using System.Linq;
using EvolvingModularRobots.Host;
using UnityEngine;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    public class TrilobyteTests : InProcessTest
    {
        [Fact]
        public void BuildsOneSegmentANodeAndDrivesEachWithFiveActions()
        {
            // Action i, for i from 1 to 20, is i/100, except every fifth action, which is 2. Each
            // segment gets four small values and a 2.
            string actions = string.Join(" ", Enumerable.Range(1, 20).Select(i => (i % 5 == 0 ? "2" : (i / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture))));
            string output = Run("Hello", "Scene:,3", "reset", "reset", Graph(Enumerable.Range(0, 4).Select(i => Node(i == 0 ? "root" : "s" + i, "root", "0", "Segment")).ToArray()),
                "step 6", "step 1 " + actions, "show");

            Assert.Single(Shown(output, "Head(Clone)"));
            Assert.Equal(4, Shown(output, "Segment(Clone)").Length);
            Assert.Single(Shown(output, "Tail(Clone)"));
            string[] lines = output.Split('\n').Select(l => l.Trim()).ToArray();
            // The last segment's actions 0.16 to 0.19 and 2 show as body joint 1.6 and leg joints
            // 1.7, 1.8, 1.9 and 10.0.
            Assert.StartsWith("Body (0.00, 1.00, -3.55) joint (1.6, 0.0, 0.0)", lines.Last(l => l.StartsWith("Body (0.00, 1.00, -3.55)")));
            Assert.Equal(new[] { "(1.7, 0.0, 0.0)", "(1.8, 0.0, 0.0)", "(1.9, 0.0, 0.0)", "(10.0, 0.0, 0.0)" }, lines.Where(l => l.StartsWith("Leg")).TakeLast(4).Select(l => l.Substring(l.IndexOf("joint") + 6)));
            Assert.Equal("reward 1.000", lines.Last(l => l.StartsWith("reward")));
        }

        [Fact]
        public void TheHeadSensorSeesBoxesInFrontWithinItsRange()
        {
            Paleobot paleobot = Object.Instantiate(Prefabs.Paleobot());
            paleobot.NumberOfSegments = 1;
            paleobot.Create();
            var box = new GameObject("Box");
            box.AddComponent<BoxCollider>();
            box.transform.position = new Vector3(0, 0, 1.8f);
            Player.Frame();

            // A box at z 1.8 sets the middle three of the nine readings to 1. At z 2.6 every
            // reading is 0.
            Assert.Equal(new[] { 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f }, paleobot.GetSensorInput());
            box.transform.position = new Vector3(0, 0, 2.6f);
            Assert.Equal(new float[9], paleobot.GetSensorInput());
        }
    }
}
