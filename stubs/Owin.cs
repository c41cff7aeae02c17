// Stand-in for the OWIN self-host (Owin, Microsoft.Owin.Hosting), which can't be restored here. It opens
// no port: WebApp.Start only runs the startup class's Configuration, as OWIN does, and hands back the host.
namespace Owin
{
    /// <summary>The application that a startup class configures.</summary>
    public interface IAppBuilder
    {
    }

    /// <summary>Maps SignalR into an application.</summary>
    public static class OwinExtensions
    {
        /// <summary>Maps the SignalR hubs; the stand-in has no route to add.</summary>
        /// <param name="builder">The application.</param>
        /// <returns>The same application.</returns>
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            return builder;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    using System;
    using global::Owin;

    /// <summary>Starts a self-hosted application.</summary>
    public static class WebApp
    {
        /// <summary>Creates the startup class and calls its Configuration.</summary>
        /// <typeparam name="TStartup">The startup class.</typeparam>
        /// <param name="url">The address to serve.</param>
        /// <returns>The host, which stops when disposed.</returns>
        public static IDisposable Start<TStartup>(string url)
        {
            var host = new Host();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                .Invoke(Activator.CreateInstance<TStartup>(), new object[] { host });
            Console.WriteLine("Serving " + url);
            return host;
        }

        /// <summary>A started application.</summary>
        private class Host : IAppBuilder, IDisposable
        {
            /// <summary>Stops the application.</summary>
            public void Dispose()
            {
            }
        }
    }
}
