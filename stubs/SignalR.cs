// Stand-in for the SignalR 2 server (Microsoft.AspNet.SignalR.Core), which can't be restored here. It has no
// network and no wire protocol: a hub is driven by calling it, and a broadcast is written to the console.
namespace Microsoft.AspNet.SignalR
{
    using System;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Hubs;

    /// <summary>A hub that clients connect to.</summary>
    public abstract class Hub
    {
        /// <summary>Gets or sets the context of the calling client.</summary>
        public HubCallerContext Context { get; set; }

        /// <summary>Called when a client connects.</summary>
        /// <returns>A completed task.</returns>
        public virtual Task OnConnected()
        {
            return Task.CompletedTask;
        }

        /// <summary>Called when a client disconnects.</summary>
        /// <param name="stopCalled">Whether the client stopped the connection.</param>
        /// <returns>A completed task.</returns>
        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.CompletedTask;
        }

        /// <summary>Called when a client reconnects.</summary>
        /// <returns>A completed task.</returns>
        public virtual Task OnReconnected()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>Resolves the server's services.</summary>
    public class DefaultDependencyResolver
    {
    }

    /// <summary>The server's global settings.</summary>
    public static class GlobalHost
    {
        /// <summary>Gets or sets the dependency resolver.</summary>
        public static DefaultDependencyResolver DependencyResolver { get; set; } = new DefaultDependencyResolver();

        /// <summary>Gets the connection manager.</summary>
        public static ConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    /// <summary>Gives the contexts of hubs.</summary>
    public class ConnectionManager
    {
        /// <summary>Gets the context of a hub.</summary>
        /// <typeparam name="T">The hub.</typeparam>
        /// <returns>The hub's context.</returns>
        public HubContext GetHubContext<T>()
            where T : Hub
        {
            return new HubContext();
        }
    }

    /// <summary>The context of a hub, to call its clients from outside it.</summary>
    public class HubContext
    {
        /// <summary>Gets the hub's clients.</summary>
        public HubClients Clients { get; } = new HubClients();
    }

    /// <summary>The clients of a hub.</summary>
    public class HubClients
    {
        /// <summary>Gets all clients: any method called on it is sent to each of them.</summary>
        public dynamic All { get; } = new ClientsProxy();

        /// <summary>Writes each call to the console, where the server would send it.</summary>
        private class ClientsProxy : DynamicObject
        {
            /// <inheritdoc />
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Console.WriteLine("{0}({1})", binder.Name, string.Join(", ", args));
                result = Task.CompletedTask;
                return true;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>The context of the client that calls a hub.</summary>
    public class HubCallerContext
    {
        /// <summary>Initializes a new instance of the <see cref="HubCallerContext"/> class.</summary>
        /// <param name="connectionId">The client's connection id.</param>
        public HubCallerContext(string connectionId)
        {
            this.ConnectionId = connectionId;
        }

        /// <summary>Gets the client's connection id.</summary>
        public string ConnectionId { get; }
    }
}
