// Stand-in for ML-Agents' side channels (no trainer here): the host hands a string to the channel
// with an id, and takes the strings that the program queued.
using System;
using System.Collections.Generic;

namespace Unity.MLAgents.SideChannels
{
    public class IncomingMessage
    {
        private readonly string text;

        internal IncomingMessage(string text)
        {
            this.text = text;
        }

        public string ReadString()
        {
            return text;
        }
    }

    public class OutgoingMessage
    {
        internal string text = "";

        public void WriteString(string str)
        {
            text += str;
        }
    }

    public abstract class SideChannel
    {
        public Guid ChannelId { get; protected set; }

        protected abstract void OnMessageReceived(IncomingMessage msg);

        internal void Receive(string message)
        {
            OnMessageReceived(new IncomingMessage(message));
        }

        protected void QueueMessageToSend(OutgoingMessage msg)
        {
            SideChannelManager.outgoing.Add(msg.text);
        }
    }

    public static class SideChannelManager
    {
        private static readonly List<SideChannel> channels = new List<SideChannel>();
        internal static readonly List<string> outgoing = new List<string>();

        public static void RegisterSideChannel(SideChannel sideChannel)
        {
            channels.Add(sideChannel);
        }

        /// <summary>
        /// The trainer's side: hands the message to the channel with that id; false when none has it.
        /// </summary>
        public static bool ProcessMessage(Guid channelId, string message)
        {
            SideChannel channel = channels.Find(c => c.ChannelId == channelId);
            channel?.Receive(message);
            return channel != null;
        }

        /// <summary>
        /// The trainer's side: the queued messages, oldest first, which leave the queue.
        /// </summary>
        public static List<string> TakeQueuedMessages()
        {
            var messages = new List<string>(outgoing);
            outgoing.Clear();
            return messages;
        }
    }
}
