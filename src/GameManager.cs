/*
 * Coordinates each evaluation run: messages from the Python side channel arrive as static
 * MessageHandler events, robot graph strings become RobotGraph objects, and a successful graph is
 * stored for the next robot build. An ML-Agents environment reset reloads a scene, tears down the
 * old robot and starts the CreateRobot coroutine, which rebuilds the animat after a few physics
 * steps. One instance persists across scene loads and is reached through Instance. The resetting
 * flag blocks a second reset until the robot has been built. Per-step state such as the physics
 * step count and the optional recording lives here, and module lists and recordings go back to
 * Python as text.
 */
using System;
using System.Collections;
using System.IO;
using EvolvingModularRobots;
using EvolvingModularRobots.Recording;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace EvolvingModularRobots
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Makes sure the physics start after n fixed updates
        /// </summary>
        [Range(1, 10)]
        [Tooltip("Makes sure the physics start after n fixed updates")]
        [SerializeField] private int warmupFixedUpdates = 5;

        /// <summary>
        /// Reference to the individual script. This script has to be a singleton.
        /// </summary>
        [Tooltip("Reference to the individual script. This script has to be a singleton.")]
        [SerializeField]
        private TreeBasedAnimat animat;

        /// <summary>
        /// Used to load an individual from a JSON file from Unity (Should be done through python)
        /// </summary>
        [Tooltip("Used to load an individual from a JSON file from Unity (Should be done through python)")] [SerializeField]
        private bool loadIndividual;

        /// <summary>
        /// The JSON file that loadIndividual reads the individual from.
        /// </summary>
        [SerializeField]
        private string individualFilePath = @"D:\Onedrive Personal\OneDrive\2_Projects\ml-agents_python\UnityMachineLearningAgents\jsonfile.json";

        /// <summary>
        /// The game manager has to be a singleton.
        /// </summary>
        private static GameManager instance;

        /// <summary>
        /// Retrieves the game manager instance.
        /// </summary>
        public static GameManager Instance => instance;

        /// <summary>
        /// Latest decoded graph. It is set only by OnSuccessfulGraphCreation and read by both robot
        /// creation paths, which report an empty graph while it is still null.
        /// </summary>
        private RobotGraph robotGraph;
        private string miscMessage;


        /// <summary>
        /// Module prefabs keyed by prefab name. SetAnimatDictionary builds it, and it is handed to
        /// every RobotGraph and to animat.Create so that graph node types can be resolved to
        /// prefabs.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Module> modulePrefabsDictionary;

        private MessageHandler messageHandler;

        /// <summary>
        /// Set to full for additional debugging statements.
        /// </summary>
        [Tooltip("Set to full for additional debugging statements.")]
        [SerializeField]
        private DebugMode debugMode;

        /// <summary>
        /// Cleared at the start of a reset and of CreateRobot, and set again only when CreateRobot
        /// reaches its end.
        /// </summary>
        private bool robotCreated;


        [Header("Recording")] [SerializeField] 
        private bool record;
        [SerializeField] private bool playRecording;

        [Header("Override Scene To Load")]
        [Tooltip("Loads Currently Open Scene instead of scene sent through python")]
        [SerializeField]
        private bool overrideSceneToLoad;

        [Header("Temp")] [SerializeField] private bool isInitialized;

        [SerializeField] private bool resetting;

        /// <summary>
        /// Counted in FixedUpdate and reported in the reset message. It is zeroed on reset and
        /// again after the warmup, so warmup steps are not included.
        /// </summary>
        private int physicsStepCounter;

        [Tooltip("For creating a random robot graph without python")] [SerializeField]
        private bool createTestRobot;

        private Recording.Recording recording;

        private void Start()
        {
            messageHandler.SendMessage("Game Manager Object status: OK");
        }

        // DontDestroyOnLoad so that our GameManager remains accessible
        // at all times. Being a singleton we can access it from anywhere using its
        // static Instance property.
        private void Awake()
        {
            // Ensure only one instance of GameManager can exist.
            if (instance != null && instance != this)
            {
                // A second GameManager, such as one placed in a reloaded scene, is switched off
                // and destroyed before it can subscribe to any event, so each message is handled
                // only once.
                gameObject.SetActive(false);
                Destroy(gameObject);
                return;
            }

            if(instance == null)
            {
                instance = this;
            }
            // Keeps this object alive through the SceneManager.LoadScene call made on each reset,
            // so its event subscriptions and the CreateRobot coroutine survive the scene switch.
            DontDestroyOnLoad(gameObject);

            if (messageHandler == null)
            {
                messageHandler = MessageHandler.Instance;
            }

            // These static events are raised from MessageHandler.OnMessageReceived as Python
            // messages are parsed by keyword.
            MessageHandler.OnReceivedRobotGraph += HandleReceivedRobotGraph;
            MessageHandler.OnReceivedSceneNumber += HandleSceneNumber;
            MessageHandler.OnReceivedMiscMessage += HandleMiscMessage;

            MessageHandler.OnReceivedPlaybackMessage += Playback;
            MessageHandler.OnReceivedRecordMessage += Record;
            MessageHandler.OnReceivedSimulationDone += Done;
            MessageHandler.OnReceivedDebugModeMessage += SetDebugMode;


            RobotGraph.OnSuccessGraphGeneration += OnSuccessfulGraphCreation;
            RobotGraph.OnFailedGraphGeneration += OnFailedGraphCreation;

            // Each ML-Agents environment reset drives OnEnvironmentReset, which reloads the scene
            // and rebuilds the robot.
            Unity.MLAgents.Academy.Instance.OnEnvironmentReset += OnEnvironmentReset;
            Unity.MLAgents.Academy.Instance.AgentPreStep += OnAgentPreStep;

            SceneManager.sceneLoaded += OnSceneLoaded;


            // The prefab dictionary has to exist before any RobotGraph below is built from it.
            SetAnimatDictionary();

            if (loadIndividual)
            {
                var JSONString = AttemptOpenJSONFile();
                new RobotGraph(modulePrefabsDictionary, JSONString);
            }


            // Set a custom logger that stops sending log messages to the console (that spams the text)
            Debug.unityLogger.logEnabled = false;
            // With logEnabled false, the Debug.Log calls in this class are filtered out, so
            // progress reports rely on messageHandler.SendMessage instead.
            Debug.unityLogger.logHandler = new CustomLogHandler();
        }

        private void SetAnimatDictionary()
        {
            // Rebuilt from scratch on each call and left empty when no animat is set.
            // Dictionary.Add throws ArgumentException if two prefabs share a name.
            modulePrefabsDictionary = new System.Collections.Generic.Dictionary<string, Module>();

            if (animat == null)
            {
                return;
            }

            foreach (var module in animat.ComponentPrefabsToUse)
            {
                modulePrefabsDictionary.Add(module.name, module.GetComponent<Module>());
            }
        }

        /// <summary>
        /// Manual reset, for example from the R key. It picks up the animat in the open scene and
        /// switches it to dummy controllers so it moves without policy actions. It then builds a
        /// graph from the JSON file or, without loadIndividual, from the prefabs alone. The graph
        /// objects are not kept here, because robotGraph changes only in OnSuccessfulGraphCreation.
        /// Without an animat, the reset still runs and reports the null animat.
        /// </summary>
        public void HandleResetInput()
        {
            animat = FindObjectOfType<TreeBasedAnimat>();

            if (animat == null)
            {

                OnEnvironmentReset();
                return;
            }

            animat.CreateDummyControllers = true;
            if (loadIndividual)
            {
                var JSONString = AttemptOpenJSONFile();
                new RobotGraph(modulePrefabsDictionary, JSONString);
            }
            else
            {
                new RobotGraph(modulePrefabsDictionary);
            }

            OnEnvironmentReset();
        }


        private void FixedUpdate()
        {
            physicsStepCounter++;

            if (record && recording != null && animat != null)
            {
                // Samples the whole animat object once per physics step, stamped with
                // Time.fixedTime.
                recording.Record(animat.gameObject, Time.fixedTime);
            }
        }

        /// <summary>
        /// Stores the scene number in the message handler so later resets reload the same scene,
        /// and destroys the current animat before switching. This object itself survives the load.
        /// </summary>
        public void LoadScene(int sceneNumber)
        {
            Debug.Log("Pressed the load scene button");
            messageHandler.sceneNumberToLoad = sceneNumber;

            gameObject.SetActive(true);
            if (animat != null)
            {
                Destroy(animat.gameObject);
            }
            SceneManager.LoadScene(sceneNumber);
        }

        private void HandleSceneNumber(string sceneNumber)
        {
            int.Parse(sceneNumber);
        }

        private void HandleMiscMessage(string message)
        {
            Debug.Log("TODO Should Handle Paleobot Message:" + message);
            messageHandler.SendMessage("Received a misc message. Nothing to do with it yet");
            miscMessage = message;
        }

        public void HandleRecord(bool val)
        {
            record = val;
        }

       

        /// <summary>
        /// Called when a scene has been loaded successfully by SceneManager
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="loadSceneMode"></param>
        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            if(debugMode == DebugMode.Full)
            {
                var toLog = $"Loaded scene {scene.name}";
                messageHandler.SendMessage(toLog);
            }
            
            // Only relevant if one creates a build that automatically loads the first scene.
            if (!isInitialized)
            {
                // Find the animat set in the scene.
                animat = FindObjectOfType<TreeBasedAnimat>();
                // While isInitialized is false, each loaded scene's animat replaces the previous
                // one and the prefab dictionary is rebuilt from its prefabs.
                SetAnimatDictionary();
            }

            // The test robot's random graph needs the animat's prefabs, so it is made once the
            // animat is set.
            if (createTestRobot && robotGraph == null && animat != null)
                new RobotGraph(modulePrefabsDictionary);
        }

        private void OnAgentPreStep(int obj)
        {
        }

        /// <summary>
        /// Reset sequence: report the old robot, reload a scene, destroy the old parts, set
        /// resetting and start CreateRobot. A reset that arrives while resetting is still true is
        /// refused until robot creation clears the flag.
        /// </summary>
        private void OnEnvironmentReset()
        {
            robotCreated = false;

            if (debugMode == DebugMode.Full)
                 messageHandler.SendMessage("Received reset command");
            
            
            if (resetting)
            {
                Debug.LogWarning("Environment already resetting.");
                messageHandler.SendMessage("Already resetting! Waiting for environment to load.");
                return;
            }

            if (animat != null)
            {
                var fitness = animat.Fitness;

                if (debugMode == DebugMode.Full)
                {
                    Debug.Log($"Fitness was {fitness}");
                    messageHandler.SendMessage($"Destroying the previous robot. Fitness score: {fitness}. Physics updates: {physicsStepCounter} fixed Physics updates");
                }
            }
            else
            {
                Debug.Log("Animat was null");
                messageHandler.SendMessage("Animat was null");
            }

            physicsStepCounter = 0;

            // This assumes the animat has been destroyed by the animat itself. Load the scene that contains the animat that the message handler has.
            if (SceneManager.GetActiveScene().isLoaded && !overrideSceneToLoad)
            {
                
                if (debugMode == DebugMode.Full)
                {
                    Debug.Log($"Loading Scene Number: {messageHandler.sceneNumberToLoad}");
                }

                // SceneManager.LoadScene switches scenes only on the next frame, so the code below
                // still runs against the current scene's objects.
                SceneManager.LoadScene(messageHandler.sceneNumberToLoad);
            }
            else if (overrideSceneToLoad)
            {
                // With overrideSceneToLoad, the open scene's build index is reloaded and the
                // number sent from Python is ignored.
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            else
            {
                // Even in this case, the old robot is destroyed and CreateRobot is still started
                // below.
                Debug.LogError("Cannot load new scene since another scene is already loading.");
            }

            // If the animat has been specified (and should not be destroyed by the scene, destroy it.
            if (animat != null)
            {
                animat.DestroyRobot();
                animat.SetDebugMode(debugMode);
            }

            // CreateRobot clears this flag again on each of its three outcomes: no animat, no
            // graph, or a built robot.
            resetting = true;

            StartCoroutine(CreateRobot());
        }

        

        private void HandleReceivedRobotGraph(string robotGraphInput)
        {
            if (debugMode == DebugMode.Full)
            {
                messageHandler.SendMessage($"Robot graph received. Attempting to decode.");
            }

            // The constructed object is discarded here, since robotGraph changes only when
            // OnSuccessfulGraphCreation runs.
            new RobotGraph(modulePrefabsDictionary, robotGraphInput);
        }

        private void OnSuccessfulGraphCreation(RobotGraph robotGraph)
        {
            if (debugMode == DebugMode.Full)
            {
                var message = $"Successful graph generation.";
                messageHandler.SendMessage(message);
            }

            // Each successful graph replaces the previous one and is used only at the next
            // CreateRobot or CreateRobotInstantly call.
            this.robotGraph = robotGraph;


        }

        /// <summary>
        /// Used for debugging
        /// </summary>
        public void CreateRobotInstantly()
        {
            // Same steps as CreateRobot, but without the warmup wait, the null-animat check or the
            // recording setup.
            if (debugMode == DebugMode.Full)
            {
                messageHandler.SendMessage($"Attempting to create robot");
            }

            physicsStepCounter = 0;
            if (robotGraph == null)
            {
                var message = "Cannot create a robot since the robotgraph is empty";
                Debug.Log(message);
                messageHandler.SendMessage(message);
            }
            else
            {
                if (debugMode == DebugMode.Full)
                {
                    messageHandler.SendMessage($"Attempting to make a robot from graph");
                }

                animat.Create(modulePrefabsDictionary, robotGraph);


                if (debugMode == DebugMode.Full)
                {
                    messageHandler.SendMessage($"Successfully created robot");
                }
            }
            physicsStepCounter = 0;
            resetting = false;

            var moduleInformation = "[Module Information]";
            foreach (var module in animat.GetCreatedRobotComponents())
            {
                moduleInformation += "," + module;
            }

            messageHandler.SendMessage(moduleInformation);
        }

        /// <summary>
        /// Create a robot (and waits for a predetermined amount of frames.
        /// </summary>
        public IEnumerator CreateRobot()
        {
            // robotCreated stays false while the coroutine waits out the warmup.
            robotCreated = false;
            if (debugMode == DebugMode.Full)
            {
                messageHandler.SendMessage($"Attempting to create robot");
            }

            if (animat == null)
            {
                messageHandler.SendMessage($"Animat was null so can't create robot.");
                resetting = false;
            }
            else
            {
                // Simulate the warmup fixed updates before creating the robot.
                for (var i = 0; i < warmupFixedUpdates; i++)
                {
                    // Yields once per physics step, so with warmupFixedUpdates at 5 the robot is
                    // built after five fixed updates.
                    yield return new WaitForFixedUpdate();
                }
                // Zeroed after the wait so that the count reported at the next reset covers only
                // the time the robot existed.
                physicsStepCounter = 0;
                if (robotGraph == null)
                {
                    var message = "Cannot create a robot since the robotgraph is empty";
                    Debug.Log(message);
                    resetting = false;
                    messageHandler.SendMessage(message);
                }
                else
                {
                    if (debugMode == DebugMode.Full)
                     messageHandler.SendMessage($"Attempting to make a robot from graph");

                    animat.Create(modulePrefabsDictionary, robotGraph);

                    if (debugMode == DebugMode.Full)
                        messageHandler.SendMessage($"Successfully created robot");

                    physicsStepCounter = 0;
                    resetting = false;
                    // Module list for Python: a fixed tag followed by names in creation order. For
                    // example, root and leg1 give "[Module Information],root,leg1", which
                    // SendMessage then prefixes with "[Unity]:".
                    var moduleInformation = "[Module Information]";
                    foreach (var module in animat.GetCreatedRobotComponents())
                    {
                        moduleInformation += "," + module;

                    }

                    Debug.Log("Sending back " + moduleInformation);
                    messageHandler.SendMessage(moduleInformation);
                }
            }


            if (record)
            {
                // A fresh recording for each individual. FixedUpdate fills it while record stays
                // on, and Done sends it.
                recording = new Recording.Recording();
            }

            if (playRecording)
            {
                // Playback runs as a separate coroutine that drives the new animat's object.
                StartCoroutine(recording.PlayRecording(animat.gameObject));
            }


            robotCreated = true;
            yield return null;
            
        }

        
        private void OnFailedGraphCreation()
        {
            if (debugMode == DebugMode.Full)
            {
                var message = "Failed to create graph from input string";
                messageHandler.SendMessage(message);
            }
        }

        public void Playback(string recordingJson)
        {
            // The first playback creates the recording that plays it.
            if (recording == null)
                recording = new Recording.Recording();
            // JsonUtility fills a RecordingFile from the JSON text. Playback then starts with the
            // next robot that CreateRobot builds.
            recording.recordingFile = JsonUtility.FromJson<Recording.Recording.RecordingFile>(recordingJson);

            playRecording = true;
        }

        public void Record(bool val)
        {
            messageHandler.SendMessage("Received command to record the next individual");
            record = val;
        }

        /// <summary>
        /// Send back the robot
        /// </summary>
        public void Done()
        {
            // The recording JSON is sent only if recording was on. Both flags are then cleared, so
            // the next individual is neither recorded nor replayed until Python asks again.
            if (recording != null && record == true)
                messageHandler.SendMessage("This is the [json recording]," + recording.GetRecordingAsJson());
            playRecording = false;
            record = false;
        }

        private void SetDebugMode(int value)
        {
            // The integer from Python is cast straight to DebugMode and also passed to the message
            // handler, which echoes each received message when the mode is Full.
            debugMode = (DebugMode) value;
            if (messageHandler != null)
            {
                messageHandler.SetDebugMode(debugMode);
            }
        }

        private string AttemptOpenJSONFile()
        {
            // Returns the file text, or an empty string rather than throwing when the file is
            // missing. That string is passed on to RobotGraph unchanged.
            if (File.Exists(individualFilePath))
            {
                Debug.Log("File exists, trying to open");
                return File.ReadAllText(individualFilePath);
            }
            else
            {
                Debug.Log("File could not be found");
                return "";
            }
        }
    }
}
