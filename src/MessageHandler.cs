/*
 * Exchanges text with the Python trainer over an ML-Agents side channel. The static field
 * initializer creates the single instance, and its private constructor registers it. Each incoming
 * string is matched by keyword and turned into one of the static events that GameManager
 * subscribes to. Outgoing text is queued only after the first incoming message, and the scene
 * number used by later resets is kept here.
 */
using System;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace EvolvingModularRobots
{
    public sealed class MessageHandler : SideChannel
    {
        /// <summary>
        /// Retrieves the message handler instance.
        /// </summary>
        public static MessageHandler Instance => instance;

        public static event Action<string> OnReceivedRobotGraph;
        public static event Action<string> OnReceivedSceneNumber;
        public static event Action OnReceivedSimulationDone;
        public static event Action<string> OnReceivedMiscMessage;
        public static event Action<bool> OnReceivedRecordMessage;
        public static event Action<string> OnReceivedPlaybackMessage;
        public static event Action<int> OnReceivedDebugModeMessage;
        private DebugMode debugMode;

        private bool establishedContact;

        public int sceneNumberToLoad;
        public bool logMessagesSent;


        /// <summary>
        /// The message handler has to be a singleton.
        ///
        /// </summary>
        private static readonly MessageHandler instance = new MessageHandler();

        public void SetDebugMode(DebugMode debugMode)
        {
            this.debugMode = debugMode;
        }

        private MessageHandler()
        {
            // The Python side must open its side channel with this same ChannelId for messages to
            // reach this instance.
            ChannelId = Guid.Parse("621f0a70-4f87-11ea-a6bf-784f4387d1f7");

            SideChannelManager.RegisterSideChannel(this);
        }


        protected override void OnMessageReceived(IncomingMessage msg)
        {
            // The first message from Python turns on sending. SendMessage calls made before that
            // are dropped, not queued.
            establishedContact = true;

            string debugString = msg.ReadString();
            if (debugMode == DebugMode.Full)
            {
                SendMessage("received " + debugString);
            }

            // Keywords are tested in this order with Contains, so the first word found decides the
            // event. A robot graph is recognised by "root" only when none of the earlier keywords
            // appears in it.
            if (debugString == "Hello")
            {
                SendMessage($"Hello, this is Unity, I am ready");
            }
            else if (debugString.Contains("Scene"))
            {
                // Expects "Scene,<number>". For example, "Scene,2" splits into "Scene" and "2",
                // and sceneNumberToLoad becomes 2 before the event fires.
                var str = debugString.Split(",");
                SendMessage("Setting scene number to " + str[1]);
                sceneNumberToLoad = Int32.Parse(str[1]);
                OnReceivedSceneNumber?.Invoke(str[1]);
            }
            else if (debugString.Contains("Record"))
            {
                var str = debugString.Split(",");
                // Convert.ToBoolean accepts "True" or "False" in any letter case, so "Record,true"
                // turns recording on.
                OnReceivedRecordMessage?.Invoke(Convert.ToBoolean(str[1]));
                SendMessage($"Will record the individual");
            }
            else if (debugString.Contains("Playback"))
            {
                SendMessage("playback of recorded individual recorded individual");

                // Everything after the first comma is kept, so commas inside the recording JSON
                // survive. For example, Playback,{"a":1,"b":2} passes {"a":1,"b":2}.
                var result = debugString.Substring(debugString.IndexOf(',') + 1);

                OnReceivedPlaybackMessage?.Invoke(result);
            }
            else if (debugString.Contains("Debug"))
            {
                var str = debugString.Split(",");
                OnReceivedDebugModeMessage?.Invoke(Convert.ToInt32(str[1]));
                SendMessage($"Debug mode will be set to " + str[1]);
            }
            else if (debugString.Contains("Done"))
            {
                OnReceivedSimulationDone?.Invoke();
            }
            else if (debugString.Contains("root"))
            {
                OnReceivedRobotGraph?.Invoke(debugString);
            }
            else
            {
                OnReceivedMiscMessage?.Invoke(debugString);
            }
        }

        /// <summary>
        /// Sends a debug message to Python
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(string message)
        {
            // Each outgoing string carries the "[Unity]:" prefix, which is also what gets logged
            // when logMessagesSent is set.
            if (establishedContact)
            {
                if (logMessagesSent)
                {
                    Debug.Log("[Unity]:" + message);
                }

                var messageToSend = new OutgoingMessage();
                messageToSend.WriteString("[Unity]:" + message);
                QueueMessageToSend(messageToSend);
            }
        }
    }
}
