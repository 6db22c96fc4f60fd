/*
 * Covers recording and playback of robot bodies. Through the host, a Record or Playback message
 * sent before a reset makes the next robot record each physics step or follow a stored recording.
 * In process, the Recording, IndividualRecorder and RecordPosition types are exercised directly,
 * with private fields reached through Prefabs.Get and Prefabs.Set. RecordingJson writes playback
 * input in the RecordingFile shape that JsonUtility reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvolvingModularRobots.Host;
using EvolvingModularRobots.Recording;
using UnityEngine;
using Xunit;
using static EvolvingModularRobots.Tests.HostProcess;
using RecordingFile = EvolvingModularRobots.Recording.Recording.RecordingFile;

namespace EvolvingModularRobots.Tests
{
    public class RecordingTests : InProcessTest
    {
        private static readonly string ThreeModules = Chain("Module", 3);

        /// <summary>
        /// A recording of these bodies in which body i is at (10 i + frame, 2, 0) in each frame.
        /// </summary>
        private static string RecordingJson(int bodies, int frames)
        {
            // For 3 bodies and 10 frames, body 1 at frame 2 has posx 12. Names are empty and every
            // time is 0, so only positions carry meaning.
            return "{\"fileContents\":[" + string.Join(",", Enumerable.Range(0, bodies).Select(i => "{\"name\":\"\",\"positionAndRotations\":[" +
                string.Join(",", Enumerable.Range(0, frames).Select(f => $"{{\"posx\":{10 * i + f},\"posy\":2,\"posz\":0,\"rotx\":0,\"roty\":0,\"rotz\":0,\"time\":0}}")) + "]}")) + "]}";
        }

        private static ModularRobot BuildThreeModules()
        {
            var prefabs = new Dictionary<string, Module> { ["Module"] = Prefabs.RobotModule("Module", 1f) };
            ModularRobot animat = new GameObject("ModularRobot").AddComponent<ModularRobot>();
            animat.Create(prefabs, new RobotGraph(prefabs, ThreeModules));
            return animat;
        }

        [Fact]
        public void RecordsTheNextRobotEveryPhysicsStepAndSendsTheRecordingOnceWhenDone()
        {
            // Record,True, comes before the second reset, so the robot built from the next graph
            // is recorded. Done is sent twice to check that the recording goes out once.
            string output = Run("Hello", "Scene:,1", "reset", "Record,True,", "reset", ThreeModules, "step 10", "Done", "Done");

            RecordingFile file = JsonUtility.FromJson<RecordingFile>(SentRecording(output));
            Assert.Equal(3, file.fileContents.Count);
            // Ten steps give five to ten samples per body. The third body was built at z 2, so its
            // last sample has posz 2.
            Assert.All(file.fileContents, body => Assert.InRange(body.positionAndRotations.Count, 5, 10));
            Assert.Equal(2f, file.fileContents[2].positionAndRotations.Last().posz);
        }

        [Fact]
        public void HandleRecordSwitchesRecordingOff()
        {
            // HandleRecord False after Record,True, turns recording off again, so no recording is
            // printed.
            string output = Run("Hello", "Scene:,1", "reset", "Record,True,", "click HandleRecord False", "reset", ThreeModules, "step 10", "Done");

            Assert.DoesNotContain("[json recording]", output);
        }

        [Fact]
        public void PlaysARecordingBackOnTheNextRobotsBodiesInAFreshRun()
        {
            // The recording has three bodies and ten frames. After six steps the bodies sit at x
            // 1, 11 and 21, which is frame 1. Two steps later body 0 is at x 3, one frame per
            // step.
            string output = Run("Hello", "Scene:,1", "reset", "Playback," + RecordingJson(3, 10), "reset", ThreeModules, "step 6", "show", "step 2", "show");

            Assert.Equal(new[] { "Body (1.00, 2.00, 0.00)", "Body (11.00, 2.00, 0.00)", "Body (21.00, 2.00, 0.00)", "Body (3.00, 2.00, 0.00)" },
                Shown(output, "Body").Take(4).Select(l => l.Substring(0, l.IndexOf(')') + 1)));
        }

        [Fact]
        public void APlaybackForAnotherNumberOfBodiesMovesNothing()
        {
            // The recording holds two bodies but the robot has three, so every body stays where it
            // was built: height 1, z 0, 1 and 2.
            string output = Run("Hello", "Scene:,1", "reset", "Playback," + RecordingJson(2, 10), "reset", ThreeModules, "step 8", "show");

            Assert.Equal(new[] { "Body (0.00, 1.00, 0.00)", "Body (0.00, 1.00, 1.00)", "Body (0.00, 1.00, 2.00)" },
                Shown(output, "Body").Select(l => l.Substring(0, l.IndexOf(')') + 1)));
        }

        [Fact]
        public void SavesAndLoadsTheRecordingFile()
        {
            ModularRobot animat = BuildThreeModules();
            var recording = new Recording.Recording();
            // One sample, stamped 0.5, for each of the three bodies.
            recording.Record(animat.gameObject, 0.5f);
            // The trailing slash is needed because the saved file is found by plain concatenation
            // with test_rec.json.
            string folder = Directory.CreateTempSubdirectory().FullName + "/";

            recording.SaveRecordingAsJSon(folder);
            var loaded = new Recording.Recording();
            loaded.LoadRecordingFromJSon(folder + "test_rec.json");

            Assert.Equal(3, loaded.recordingFile.fileContents.Count);
            // Saving and then loading must give back the same JSON.
            Assert.Equal(recording.GetRecordingAsJson(), loaded.GetRecordingAsJson());
        }

        [Fact]
        public void TheAnimatRecordsItsBodies()
        {
            ModularRobot animat = BuildThreeModules();

            // Two calls give two samples to each of the three bodies.
            animat.Record();
            animat.Record();

            RecordingFile file = JsonUtility.FromJson<RecordingFile>(((Recording.Recording)Prefabs.Get(animat, "recording")).GetRecordingAsJson());
            Assert.Equal(new[] { 2, 2, 2 }, file.fileContents.Select(body => body.positionAndRotations.Count));
        }

        [Fact]
        public void IndividualRecorderRecordsEveryTransformOfEachPart()
        {
            ModularRobot animat = BuildThreeModules();
            var go = new GameObject("Recorder");
            // The object is inactive while modularRobot is set, because Unity runs Awake and
            // OnEnable only on activation; the field is already filled by then. Player.Frame then
            // runs one frame.
            go.SetActive(false);
            IndividualRecorder recorder = go.AddComponent<IndividualRecorder>();
            Prefabs.Set(recorder, "modularRobot", animat);
            go.SetActive(true);
            Player.Frame();

            recorder.Record(1f);
            recorder.Record(2f);

            var sequence = (Dictionary<string, Dictionary<string, List<IndividualRecorder.PositionAndRotation>>>)Prefabs.Get(recorder, "recordedSequence");
            Assert.Equal(new[] { "root", "n1", "n2" }, sequence.Keys);
            // Each part is keyed by node name, and each of its transforms by object name, from the
            // clone down to its ParentSite.
            Assert.All(sequence.Values, part => Assert.Equal(new[] { "Module(Clone)", "Body", "ColliderBox", "Site0", "Site1", "Site2", "Site3", "ParentSite" }, part.Keys));
            // Every transform holds exactly the two samples, with times 1 and 2.
            Assert.All(sequence.Values.SelectMany(part => part.Values), samples => Assert.Equal(new[] { 1f, 2f }, samples.Select(s => s.time)));
        }

        [Fact]
        public void RecordPositionWritesTheHeightsAfter2000PhysicsSteps()
        {
            var body = new GameObject("Body");
            body.transform.position = new Vector3(0, 2, 0);
            var effector = new GameObject("Effector");
            effector.transform.position = new Vector3(0, 0.5f, 0);
            // Kept inactive so fileName and endEffectorTransform are set before the component's
            // start-up runs on activation.
            body.SetActive(false);
            RecordPosition recorder = body.AddComponent<RecordPosition>();
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "heights");
            Prefabs.Set(recorder, "fileName", file);
            Prefabs.Set(recorder, "endEffectorTransform", effector.transform);
            body.SetActive(true);

            for (int i = 0; i < 2000; i++)
            {
                Player.Frame();
            }

            string[] heights = File.ReadAllText(file + ".csv").Split(',', System.StringSplitOptions.RemoveEmptyEntries);
            // 2000 steps give 4000 values, two per step: the body height, then the effector
            // height, starting at 2 and 0.5.
            Assert.Equal(4000, heights.Length);
            Assert.Equal(new[] { "2", "0.5" }, heights.Take(2));
        }
    }
}
