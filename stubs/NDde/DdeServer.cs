// Stand-in for the NDde library (DDE server and the poking client side): in-process services by name.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NDde.Server
{
    public enum PokeResult { Processed }

    public sealed class DdeConversation
    {
        internal DdeConversation(string topic) { Topic = topic; }
        public string Topic { get; }
    }

    /// <summary>Runs marshalled calls on the caller's thread.</summary>
    public sealed class DdeContext : ISynchronizeInvoke
    {
        public bool InvokeRequired => false;
        public IAsyncResult BeginInvoke(Delegate method, object[] args) => throw new NotSupportedException();
        public object EndInvoke(IAsyncResult result) => throw new NotSupportedException();
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }

    public abstract class DdeServer
    {
        internal static readonly Dictionary<string, DdeServer> Registered = new Dictionary<string, DdeServer>(StringComparer.OrdinalIgnoreCase);

        protected DdeServer(string service) { Service = service; }

        public string Service { get; }
        public DdeContext Context { get; } = new DdeContext();
        public bool IsRegistered { get; private set; }

        public virtual void Register()
        {
            lock (Registered)
            {
                if (Registered.ContainsKey(Service)) throw new InvalidOperationException("The service " + Service + " is already registered.");
                Registered[Service] = this;
            }
            IsRegistered = true;
        }

        public virtual void Unregister()
        {
            lock (Registered) Registered.Remove(Service);
            IsRegistered = false;
        }

        /// <summary>Notifies advise loops on topic/item; no client holds one here.</summary>
        public void Advise(string topic, string item)
        {
            if (!IsRegistered) throw new InvalidOperationException("The server is not registered.");
        }

        protected abstract PokeResult OnPoke(DdeConversation conversation, string item, byte[] data, int format);

        internal PokeResult Poke(string topic, string item, byte[] data, int format) => OnPoke(new DdeConversation(topic), item, data, format);
    }
}

namespace NDde.Client
{
    using NDde.Server;

    /// <summary>The poking side (the terminal's DDE output).</summary>
    public sealed class DdeClient
    {
        DdeServer server;
        public DdeClient(string service, string topic) { Service = service; Topic = topic; }
        public string Service { get; }
        public string Topic { get; }
        public bool IsConnected => server != null && server.IsRegistered;

        public void Connect()
        {
            lock (DdeServer.Registered)
                if (!DdeServer.Registered.TryGetValue(Service, out server)) throw new InvalidOperationException("The client failed to connect to " + Service + ".");
        }

        public void Poke(string item, byte[] data, int format, int timeout)
        {
            if (!IsConnected) throw new InvalidOperationException("The client is not connected.");
            server.Poke(Topic, item, data, format);
        }
    }
}
