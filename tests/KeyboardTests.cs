/*
 * Drives the host with command lines through Run and checks the text it prints: number keys and R
 * load a scene and a random robot, H toggles the UI, buttons load scenes, and the right mouse
 * button with W, LeftShift or MouseX moves the Fly camera. The output is split at "scene " so that
 * each chunk holds one "show" snapshot, whose first line ends with the animat type of the loaded
 * scene.
 */
using System.Linq;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;

namespace EvolvingModularRobots.Tests
{
    /// <summary>
    /// A person at the keyboard, the UI buttons and the Fly camera, through the host's scenes.
    /// </summary>
    public class KeyboardTests
    {
        [Theory]
        [InlineData("Alpha1", "ModularRobot")]
        [InlineData("Alpha2", "SimsAnimat")]
        [InlineData("Alpha3", "Trilobyte")]
        public void NumberKeysLoadTheSceneAndRBuildsARandomRobotThatMoves(string key, string animat)
        {
            // R draws a random robot, at times its root alone with no joint: press it up to eight times.
            string[] presses = Enumerable.Repeat(new[] { "press R", "step 8", "show", "step 3", "show" }, 8).SelectMany(l => l).ToArray();
            // Alpha1 and R first load a scene and draw a robot, so the key under test has to
            // replace them; the eight R rounds come after it.
            string output = Run(new[] { "press Alpha1", "press R", "step 8", "press " + key }.Concat(presses).ToArray());

            string[] shows = output.Split("scene ").Skip(1).ToArray();
            Assert.All(shows, s => Assert.EndsWith(animat, s.Split('\n')[0]));
            Assert.Single(Shown(shows[0], animat));
            // The first snapshot must hold exactly one object of the chosen animat type and none
            // of the other robot type; for ModularRobot that other type is SimsAnimat.
            Assert.Empty(Shown(shows[0], animat == "ModularRobot" ? "SimsAnimat" : "ModularRobot"));
            string[][] joints = shows.Select(s => s.Split('\n').Where(l => l.Contains("joint")).ToArray()).ToArray();
            // Each R round prints two snapshots, after 8 steps and after 3 more, so chunks of two
            // line up with rounds; the first round whose first snapshot lists any joint is taken,
            // and its two joint listings must differ.
            string[][] moved = joints.Chunk(2).FirstOrDefault(pair => pair[0].Length > 0);
            Assert.NotNull(moved);
            Assert.NotEqual(moved[0], moved[1]);
        }

        [Fact]
        public void HHidesAndShowsTheUI()
        {
            string[] shows = Run("press H", "show", "press H", "show").Split("scene ").Skip(1).ToArray();

            Assert.Empty(Shown(shows[0], "UI"));
            Assert.Single(Shown(shows[1], "UI"));
        }

        [Fact]
        public void ButtonsLoadTheirScenes()
        {
            string output = Run("click RunSims", "show", "click RunModularRobot", "show", "Hello", "Scene:,1", Chain("Module", 2), "reset", "step 8", "click LoadScene 3", "show");

            // Each "scene " line gives the scene number and animat type, in the order RunSims,
            // RunModularRobot and LoadScene 3 were used.
            Assert.Equal(new[] { "2 SimsAnimat", "1 ModularRobot", "3 Trilobyte" }, output.Split('\n').Where(l => l.StartsWith("scene ")).Select(l => l.Substring(6)));
            // The two-module chain sent after RunModularRobot is built, and its nodes come back as
            // root and n1.
            Assert.Equal(new[] { "root", "n1" }, ModuleInformation(output));
        }

        [Fact]
        public void FlyMovesTheCameraWhileTheRightMouseButtonIsHeld()
        {
            string output = Run("press Mouse1 W", "show", "press Mouse1 W LeftShift", "show", "press W", "show", "press Mouse1 MouseX=10", "show");

            // With Mouse1 held, W moves the camera to z -9.80, and W with LeftShift moves it 0.4
            // further. W alone moves nothing. MouseX=10 turns the yaw to 11.3 without moving the
            // camera. Substring(12) drops the "Main Camera " prefix.
            Assert.Equal(new[] { "(0.00, 3.00, -9.80) rotation (0.0, 0.0, 0.0)", "(0.00, 3.00, -9.40) rotation (0.0, 0.0, 0.0)", "(0.00, 3.00, -9.40) rotation (0.0, 0.0, 0.0)", "(0.00, 3.00, -9.40) rotation (0.0, 11.3, 0.0)" },
                Shown(output, "Main Camera").Select(l => l.Substring(12)));
        }
    }
}
