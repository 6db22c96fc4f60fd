using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace EvolvingModularRobots.Recording
{
    /// <summary>
    /// Class used to record a simulation and to playback a simulated robot at a later point in time.
    /// </summary>
    [System.Serializable]
    class Recording
    {
        /// <summary>
        /// Struct of the position and rotation (euler angles) 
        /// to save at a given point in time for a robot part in the modular robot.
        /// </summary>
        [System.Serializable]
        public struct PositionAndRotation
        {
            public float posx;
            public float posy;
            public float posz;
            public float rotx;
            public float roty;
            public float rotz;
            public float time;
        }

        /// <summary>
        /// Class saving a name and the recording of this object as a list of "PositionAndRotation".
        /// </summary>
        [System.Serializable]
        public class RecordingFileSnippet
        {
            /// <summary>
            /// Name of the object.
            /// </summary>
            [SerializeField]
            public string name;

            /// <summary>
            /// Recording of the position and rotation over time steps for the gameobject with "name".
            /// </summary>
            [SerializeField]
            public List<PositionAndRotation> positionAndRotations;

            /// <summary>
            /// Keeps the given list itself rather than a copy.
            /// </summary>
            public RecordingFileSnippet(string name, List<PositionAndRotation> positionAndRotations)
            {
                this.name = name;
                this.positionAndRotations = positionAndRotations;
            }
            /// <summary>
            /// Starts with an empty list so RecordObject can append to it immediately.
            /// </summary>
            public RecordingFileSnippet()
            {
                this.positionAndRotations = new List<PositionAndRotation>();
            }
        }

        /// <summary>
        /// Object containing a list of recordings.
        /// </summary>
        [System.Serializable]
        public class RecordingFile
        {
            /// <summary>
            /// List of recordings.
            /// </summary>
            [SerializeField]
            public List<RecordingFileSnippet> fileContents;
            public RecordingFile()
            {
                fileContents = new List<RecordingFileSnippet>();
            }
        }

        /// <summary>
        /// Recording file of different objects.
        /// </summary>
        [SerializeField]
        public RecordingFile recordingFile = null;

        /// <summary>
        /// Plays the recording back by setting the transform of all childs of "root" to the position and rotation recorded in the recording file.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public IEnumerator PlayRecording(GameObject root)
        {
            // Playback starts only after the next physics step.
            yield return new WaitForFixedUpdate();

            if(recordingFile == null)
            {
                Debug.LogError("No recording file to play");
                // After this error the coroutine ends without moving anything.
                yield return null;
            }
            else
            {
                // Passing true makes every found rigidbody kinematic, so physics does not move the
                // objects while their poses are set directly.
                List<GameObject> gameObjects = FindAnimatedObjects(root, true);

                // Objects are matched to snippets by index, not by name. This relies on the same
                // breadth-first order here as during recording.
                if (gameObjects.Count != recordingFile.fileContents.Count)
                {
                    Debug.LogError("Number of game objects in recording file does not match the number of gameobjects of the currently generated individual");
                    Debug.LogError($"{gameObjects.Count} and {recordingFile.fileContents.Count}");
                }
                else if (recordingFile.fileContents.Count == 0)
                {
                    // Only reached when both counts are zero.
                    Debug.LogError("no file contents in the recording file");
                }
                else
                {
                    // The frame count comes from the first snippet. Every other snippet must hold
                    // at least this many samples, or Playback indexes past the end of its list.
                    int numberOfFrames = recordingFile.fileContents[0].positionAndRotations.Count;
                    int frameCounter = 0;
                    while (frameCounter < numberOfFrames)
                    {
                        // Plays one frame per fixed update. The recorded time values are not used
                        // for timing.
                        Playback(gameObjects, frameCounter);
                        frameCounter++;
                        yield return new WaitForFixedUpdate();
                    }
                    // The recording plays a second time from frame 0.
                    frameCounter = 0;
                    while(frameCounter < numberOfFrames)
                    {
                        Playback(gameObjects, frameCounter);
                        frameCounter++;
                        yield return new WaitForFixedUpdate();
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Plays back the futures the gameobjects in the given list have at "frame".
        /// </summary>
        /// <param name="gameObjects"></param>
        /// <param name="frame"></param>
        private void Playback(List<GameObject> gameObjects, int frame)
        {
            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (gameObjects[i] == null)
                {
                    // A destroyed object is skipped; the objects after it are still posed.
                    continue;
                }
                else
                {
                    PositionAndRotation pr = recordingFile.fileContents[i].positionAndRotations[frame];
                    gameObjects[i].transform.position = new Vector3(pr.posx, pr.posy, pr.posz);
                    gameObjects[i].transform.rotation = Quaternion.Euler(new Vector3(pr.rotx, pr.roty, pr.rotz));
                }
            }
        }

        public string PositionAndRotationListToString(List<PositionAndRotation> list)
        {
            string res = "";
            foreach (PositionAndRotation pr in list)
            {
                // Writes one line per sample, with fields in struct order and time last.
                res += PositionAndRotationToString(pr) + "\n";
            }
            return res;
        }

        public string PositionAndRotationToString(PositionAndRotation pr)
        {
            return $"{pr.posx},{pr.posy},{pr.posz},{pr.rotx},{pr.roty},{pr.rotz},{pr.time}";
        }

        /// <summary>
        /// Creates a PositionAndRotation from the specified parameters.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public PositionAndRotation SetPositionAndRotation(GameObject target, float time)
        {
            PositionAndRotation pr;
            Vector3 position = target.transform.position;
            Vector3 euler = target.transform.rotation.eulerAngles;
            pr.posx = position.x;
            pr.posy = position.y;
            pr.posz = position.z;

            pr.rotx = euler.x;
            pr.roty = euler.y;
            pr.rotz = euler.z;

            pr.time = time;
            return pr;
        }

        /// <summary>
        /// Records the position, rotation and time of target at time and saves it to RecordingFileSnippet at position index.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="index"></param>
        /// <param name="time"></param>
        private void RecordObject(GameObject target, int index, float time)
        {
            string name = GetFullName(target);
            // A snippet is added only when index equals Count; a larger index throws. Record
            // passes consecutive indices from 0, so its first call creates one snippet per object.
            if (recordingFile.fileContents.Count > index)
            {
                recordingFile.fileContents[index].positionAndRotations
                    .Add(SetPositionAndRotation(target, time));
            }
            else
            {
                recordingFile.fileContents.Add(new RecordingFileSnippet { name = name });
                recordingFile.fileContents[index].positionAndRotations.Add(SetPositionAndRotation(target, time));
            }
        }

        /// <summary>
        /// Returns the instance id of the gameobject as a string to identify different gameobjects.
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public string GetFullName(GameObject go)
        {
            // Instance IDs are unique only within one session, so they cannot identify objects
            // across runs.
            return go.GetInstanceID().ToString();
        }

        /// <summary>
        /// Records the position, rotation and time of all childs of root at time "time".
        /// </summary>
        /// <param name="root"></param>
        /// <param name="time"></param>
        public void Record(GameObject root, float time)
        {
            // The recording file is created on the first call to Record.
            if (recordingFile == null)
            {
                recordingFile = new RecordingFile();
            }

            // Uses the default false, so every found rigidbody is also made non-kinematic as a
            // side effect of recording.
            List<GameObject> gameObjects = FindAnimatedObjects(root);
            for (int i = 0; i < gameObjects.Count; i++)
            {
                RecordObject(gameObjects[i], i, time);
            }
        }

        /// <summary>
        /// Finds all children with a rigidbody attached and adds them to a list that it returns.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="kinematicRigidbodies"></param>
        /// <returns></returns>
        public List<GameObject> FindAnimatedObjects(GameObject root, bool kinematicRigidbodies = false)
        {
            List<GameObject> res = new List<GameObject>();
            Queue<GameObject> searchQueue = new Queue<GameObject>();
            searchQueue.Enqueue(root);
            while (searchQueue.Count > 0)
            {

                GameObject p = searchQueue.Dequeue();
                // Objects without a rigidbody are not added, but their children are still
                // searched.
                if (p.TryGetComponent<Rigidbody>(out Rigidbody rb))
                {
                    rb.isKinematic = kinematicRigidbodies;
                    res.Add(p.gameObject);
                }
                foreach (Transform child in p.transform)
                {
                    searchQueue.Enqueue(child.gameObject);
                }
            }
            return res;
        }

        /// <summary>
        /// Opens json file and returns its contents as a string.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string OpenJsonRecordingFile(string path)
        {
            if (File.Exists(path))
            {
                Debug.Log("File exists, trying to open recording file at " + path);
                return File.ReadAllText(path);
            }
            else
            {
                Debug.Log("Recording file could not be found");
                // Returns an empty string when the file is missing, which is the same result as an
                // existing empty file.
                return "";
            }
        }

        /// <summary>
        /// Transform and returns the recording as a json string.
        /// </summary>
        /// <returns></returns>
        public string GetRecordingAsJson()
        {
            return JsonUtility.ToJson(recordingFile);
        }

        /// <summary>
        /// Transforms the recording into a json string and saves it at path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        public void SaveRecordingAsJSon(string path, string filename = "test_rec.json")
        {
            string contents = JsonUtility.ToJson(recordingFile);
            Debug.Log("Saving Recording at " + path + filename);
            Debug.Log("Saving " + contents);
            // Path and filename are joined directly, so path needs a trailing separator, e.g.
            // "out/" + "test_rec.json". An existing file is overwritten.
            File.WriteAllText(path + filename, contents);
        }

        /// <summary>
        /// Loads the recording from the json file at path.
        /// </summary>
        /// <param name="path"></param>
        public void LoadRecordingFromJSon(string path)
        {
            recordingFile = JsonUtility.FromJson<RecordingFile>(OpenJsonRecordingFile(path));
        }
    }
}
