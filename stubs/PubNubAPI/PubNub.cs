// Stand-in for the PubNub SDK and its cloud (PubNubAPI): an in-process broker. Every publish is
// kept on its channel, written to standard output and answered through the callback; nothing
// leaves the machine, whatever Origin says.
using System;
using System.Collections.Generic;

namespace PubNubAPI
{
    public enum PNLogVerbosity { NONE, BODY }

    public class PNConfiguration
    {
        public string SubscribeKey { get; set; }
        public string PublishKey { get; set; }
        public PNLogVerbosity LogVerbosity { get; set; }
        public string UUID { get; set; }
        public string Origin { get; set; }
        public bool Secure { get; set; }
    }

    public class PNPublishResult { public long Timetoken { get; set; } }
    public class PNStatus { public bool Error { get; set; } public string Channel { get; set; } }

    public class PubNub
    {
        /// <summary>Every message published, by channel, in order.</summary>
        public static readonly Dictionary<string, List<object>> Channels = new Dictionary<string, List<object>>();
        static long timetoken;

        public PNConfiguration PNConfig { get; }
        public PubNub(PNConfiguration config) { PNConfig = config; }
        public PublishBuilder Publish() => new PublishBuilder();

        public class PublishBuilder
        {
            string channel;
            object message;
            public PublishBuilder Channel(string c) { channel = c; return this; }
            public PublishBuilder Message(object m) { message = m; return this; }
            public void Async(Action<PNPublishResult, PNStatus> callback)
            {
                lock (Channels)
                {
                    if (!Channels.TryGetValue(channel, out var list)) Channels[channel] = list = new List<object>();
                    list.Add(message);
                }
                Console.WriteLine($"PubNub publish [{channel}] {message}");
                callback?.Invoke(new PNPublishResult { Timetoken = ++timetoken }, new PNStatus { Channel = channel });
            }
        }
    }
}
