/*
 * Hosts a SignalR server inside the AV2 add-in so that remote clients can query the host object
 * and receive its events. Initialize connects the host object, a State loaded from settings and
 * the IoLinkUI. The UI's buttons call StartServer and StopServer, which start an OWIN web app
 * configured by Startup or dispose of it. SignalR creates a new AV2Hub for each client call, so
 * hubs reach the host through the static Av2HostObject and track connections in the static
 * ConnectedUser.Ids list, which is guarded by locks. Host events pass through SendAV2Event, which
 * wraps them in a JSON envelope and broadcasts it to every connected client.
 */
namespace IoLink
{
    using System;
    using System.AddIn;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.AspNet.SignalR;
    using Microsoft.Owin;
    using Microsoft.Owin.Hosting;
    using Newtonsoft.Json;
    using Contracts.AddInViews;
    using UI;
    using CommonAddin;
    using Owin;

    [AddIn("ioLink", Version = "1.0.0.0", Publisher = "Sample Instruments", Description = "Exposes parts of the AV2 API via SignalR")]
    public class IoLinkAddin : IWpfAddIn
    {
        /// <summary>Server global. </summary>
        public class Startup
        {
            /// <summary>Signal r startup class </summary>
            /// <param name="app">The application (OWIN).</param>
            public void Configuration(IAppBuilder app)
            {
                // OWIN implementation of startup
                GlobalHost.DependencyResolver = new DefaultDependencyResolver();
                // Maps SignalR hubs at the default /signalr path, and clients call AV2Hub's public
                // methods through it.
                app.MapSignalR();
            }
        }

        /// <summary>
        /// Each method here that uses the host first checks Av2HostObject and, when it is null,
        /// returns a fallback string or 0 instead of calling it.
        /// </summary>
        public class AV2Hub : Hub
        {
            /// <summary>
            ///     Called when a client connects.
            /// </summary>
            /// <returns>the task data?</returns>
            public override Task OnConnected()
            {
                // Hub instances are created per call and may run on different threads, so each
                // access to the shared list takes this lock.
                lock (AV2Hub.ConnectedUser.Ids)
                {
                    AV2Hub.ConnectedUser.Ids.Add(Context.ConnectionId);
                }

                Console.WriteLine("OnConnected " + Context.ConnectionId);
                // Raised outside the lock; the handler added in Initialize turns it into a
                // ConnectionCount property notification for the UI.
                ConnectionCountChanged?.Invoke(this, new EventArgs());
                return base.OnConnected();
            }

            /// <summary>
            ///     Called when [disconnected].
            /// </summary>
            /// <param name="stopCalled">if set to <c>true</c> [stop called].</param>
            /// <returns>the task data?</returns>
            public override Task OnDisconnected(bool stopCalled)
            {
                lock (AV2Hub.ConnectedUser.Ids)
                {
                    AV2Hub.ConnectedUser.Ids.Remove(Context.ConnectionId);
                }

                Console.WriteLine("OnDisconnected {0} {1}", stopCalled,Context.ConnectionId);
                ConnectionCountChanged?.Invoke(this, new EventArgs());
                return base.OnDisconnected(stopCalled);
            }

            public override Task OnReconnected()
            {
                lock (AV2Hub.ConnectedUser.Ids)
                {
                    // Removing before adding keeps a connection that is still listed from
                    // appearing twice, and adds back one that was dropped.
                    AV2Hub.ConnectedUser.Ids.Remove(Context.ConnectionId);
                    AV2Hub.ConnectedUser.Ids.Add(Context.ConnectionId);
                }

                ConnectionCountChanged?.Invoke(this, new EventArgs());
                return base.OnReconnected();
            }

            public string Version()
            {
                // Without a host object a fixed string is returned instead of the host's version.
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "1.2345";
                }
                return IoLinkAddin.Av2HostObject?.GetAv2Version();
            }

            public string GetExperimentFile(string filePath)
            {
                // The trailing separator is trimmed and then appended once, so the prefix test
                // below cannot match a sibling folder whose name merely starts with the same text.
                var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath collapses ".." segments, so "..\x.txt" resolves to the parent of
                // AppData and fails the prefix test; an absolute filePath replaces baseFolder in
                // Combine and is checked the same way.
                var fullPath = Path.GetFullPath(Path.Combine(baseFolder, filePath));
                // Paths outside the base folder and missing files both get the same message string
                // rather than an exception.
                if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) || !File.Exists(fullPath))
                {
                    return "File does not exist";
                }

                return File.ReadAllText(fullPath);
            }

            public string GetPatternById(int id)
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "AV2 is null";
                }

                return JsonConvert.SerializeObject(IoLinkAddin.Av2HostObject.GetPattern(id));
            }

            public int GetWarmupTime()
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return 0;
                }

                return IoLinkAddin.Av2HostObject.GetLaserWarmupTime();
            }

            public int GetWashoutDelay()
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return 0;
                }

                return IoLinkAddin.Av2HostObject.GetWashoutDelay();
            }

            public string GetChronicleInfo()
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "AV2 is null";
                }
                var allData = IoLinkAddin.Av2HostObject.GetAllICPData();
                // Strip this down
                foreach(var d in allData)
                {
                    // Each item's DataDictionary and TimeData are emptied before serializing, so
                    // the JSON carries only the other fields of each item.
                    d.DataDictionary.Clear();
                    d.TimeData.Clear();
                }
                return JsonConvert.SerializeObject(allData);
            }

            public string GetPatternInfo()
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "AV2 is null";
                }
                var allData = IoLinkAddin.Av2HostObject.GetAllPatternScans();
                return JsonConvert.SerializeObject(allData);
            }

            public string GetChronicleStatus()
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "AV2 is null";
                }
                return JsonConvert.SerializeObject(IoLinkAddin.Av2HostObject.GetChronicleStatus());
            }

            public string AV2Command(string name, string argsString)
            {
                if (IoLinkAddin.Av2HostObject == null)
                {
                    return "AV2 is not running.";
                }

                try
                {
                    // Looks up a public method of IHostObject by its exact name; an unknown name
                    // gives null, and the NullReferenceException that follows ends in the catch.
                    var m = typeof(IHostObject).GetMethod(name);
                    var args = m.GetParameters();
                    var values = new object[args.Length];
                    var i = 0;
                    // Every comma separates values, strings beyond the parameter count are
                    // ignored, and parameters without a matching string stay null.
                    foreach (var argString in argsString.Split(','))
                    {
                        if (i >= args.Length)
                        {
                            break;
                        }

                        // Each piece is converted by the TypeDescriptor converter for its
                        // parameter type; for a method taking (int, bool), argsString "3,true"
                        // gives values {3, true}.
                        var converter = System.ComponentModel.TypeDescriptor.GetConverter(args[i].ParameterType);
                        values[i] = converter.ConvertFrom(argString);
                        i++;
                    }

                    // The result is returned as JSON, and a void method yields null, which
                    // serializes as "null".
                    var result = m.Invoke(IoLinkAddin.Av2HostObject, values);
                    return JsonConvert.SerializeObject(result);
                }
                catch (Exception e)
                {
                    // The message box is shown from a thread-pool task so the hub call does not
                    // wait for it; the same text is returned to the client.
                    Task.Run(() => MessageBox.Show($"Could not call method {name}: {e}"));
                    return $"Could not call method {name}: {e}";
                }
            }

            /// <summary>
            /// This class contains which user ids are connected.
            /// </summary>
            public static class ConnectedUser
            {
                /// <summary>Holds the Ids of connected users.</summary>
                public static List<string> Ids = new List<string>();
            }

            /// <summary>Event handler for when we get an updated connection count</summary>
            public static event EventHandler ConnectionCountChanged;
        }

        /// <summary>
        /// Raised by Initialize and Shutdown; the UI and StopServer subscribe to them.
        /// </summary>
        public event Notify InitializeEvent;
        public event Notify ShutdownEvent;

        private IDisposable _webapp;
        private IoLinkUI _mainUiContainer;
        private State _state;

        /// <summary>
        /// Static so that AV2Hub instances, which SignalR creates, can reach the host; it is null
        /// when the host passed none.
        /// </summary>
        private static IHostObject Av2HostObject { get; set; }

        public static IoLinkAddin Instance { get; private set; }

        /// <summary>
        /// True when no host object was supplied, the same condition under which the hub methods
        /// answer with fallbacks.
        /// </summary>
        public static bool IsInDebugMode
        {
            get { return Av2HostObject == null; }
        }

        /// <summary>Gets our avalon user controls.</summary>
        /// <returns>
        /// The IList, holds user control.
        /// </returns>
        public IList<FrameworkElement> GetAddInUis()
        {
            // Returns the control built in Initialize; before Initialize the list holds a single
            // null.
            return new List<FrameworkElement> { _mainUiContainer };
        }

        public IList<string> GetUiNames()
        {
            return new List<string> { "ioLink" };
        }

        public void Initialize(IHostObject hostObj)
        {
            // The server URL and auto-start flag come from user settings and are written back in
            // Shutdown.
            _state = new State();
            _state.ServerUrl = Properties.Settings.Default.ServerUrl;
            _state.AutoStart = Properties.Settings.Default.AutoStartServer;
            _state.Version = AssemblyInfo.GetGitHash();
            
            Av2HostObject = hostObj;

            _mainUiContainer = new IoLinkUI();
            _mainUiContainer.DataContext = _state;
            Instance = this;
            
            // The UI handler is attached just before the event is raised, so it runs during this
            // call.
            this.InitializeEvent += _mainUiContainer.Instance_InitializeEvent;
            this.InitializeEvent?.Invoke();

            this.ShutdownEvent += _mainUiContainer.Instance_ShutdownEvent;
            // Handlers run in subscription order, so Shutdown stops the server after the UI's
            // handler.
            this.ShutdownEvent += () => this.StopServer(null, null);

            // A connection change in any hub instance reaches this state object as a
            // ConnectionCount notification for bindings.
            AV2Hub.ConnectionCountChanged += (sender, args) => _state.NotifyPropertyChanged("ConnectionCount");
            _mainUiContainer.ServerStartRequested += this.StartServer;
            _mainUiContainer.ServerStopRequested += this.StopServer;
            _mainUiContainer.TestEventRequested += this.SendAV2Event;
            // Auto-start comes before the host check, so the server can start without a host
            // object.
            if (_state.AutoStart)
            {
                this.StartServer(null, null);
            }

            // Without a host, only the server and UI are connected, and hub methods answer with
            // their fallbacks.
            if (Av2HostObject == null)
            {
                return;
            }

            // All five host events share SendAV2Event, which tells them apart by the type of their
            // EventArgs.
            Av2HostObject.ICPDataReceivedEvent += this.SendAV2Event;
            Av2HostObject.PatternListChanged += this.SendAV2Event;
            Av2HostObject.LaserPropertyChanged += this.SendAV2Event;
            Av2HostObject.ExperimentUpdate += this.SendAV2Event;
            Av2HostObject.GenericEvent += this.SendAV2Event;
        }

        public void Shutdown()
        {
            // Deregister everything.
            if (Av2HostObject != null)
            {
                // These removals mirror the subscriptions in Initialize, and the null check
                // matches the early return there.
                Av2HostObject.ICPDataReceivedEvent -= this.SendAV2Event;
                Av2HostObject.PatternListChanged -= this.SendAV2Event;
                Av2HostObject.LaserPropertyChanged -= this.SendAV2Event;
                Av2HostObject.ExperimentUpdate -= this.SendAV2Event;
                Av2HostObject.GenericEvent -= this.SendAV2Event;
            }

            // State values edited through the UI are written back before ShutdownEvent stops the
            // server.
            Properties.Settings.Default.ServerUrl = _state.ServerUrl;
            Properties.Settings.Default.AutoStartServer = _state.AutoStart;
            Properties.Settings.Default.Save();
            ShutdownEvent?.Invoke();
        }

        private void StartServer(object sender, EventArgs args)
        {
            Console.WriteLine("Starting server...");
            // An empty URL is replaced with the same default the settings declare, and the
            // replacement is saved on shutdown.
            if (string.IsNullOrEmpty(_state.ServerUrl))
            {
                _state.ServerUrl = "http://+:8888";
            }

            try
            {
                // WebApp.Start creates Startup and calls its Configuration; the returned handle is
                // kept so StopServer can dispose of it.
                this._webapp = WebApp.Start<Startup>(_state.ServerUrl);
                _state.ServerIsActive = true;
                Console.WriteLine("Server running on " + _state.ServerUrl);
                _state.Status = "Server running on " + _state.ServerUrl;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Could not start server: {e}");
                // Shows the inner exception's message when there is one, and otherwise the outer
                // one.
                _state.Status = e.InnerException?.Message ?? e.Message;
            }
        }

        private void StopServer(object sender, EventArgs args)
        {
            try
            {
                _state.ServerIsActive = false;
                // Disposing of the handle stops the host, and the ?. covers a stop requested
                // before any successful start.
                this._webapp?.Dispose();
                lock (AV2Hub.ConnectedUser.Ids)
                {
                    // The list is emptied here so that the reported connection count drops to zero
                    // with the server.
                    AV2Hub.ConnectedUser.Ids.Clear();
                }

                _state.NotifyPropertyChanged("ConnectionCount");
                _state.Status = "Server stopped";
            }
            catch(Exception e)
            {
                _state.Status = e.InnerException?.Message ?? e.Message;
            }

            // Set again after the catch so the state reads inactive whichever path was taken.
            _state.ServerIsActive = false;
        }

        /// <summary>
        /// Sends an event to all connected SignalR clients.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private async void SendAV2Event(object sender, EventArgs args)
        {
            // The envelope has two keys and the payload is itself JSON, so a GenericEventArgs
            // becomes {"Payload":"{...}","EventType":"GenericEvent"}, with the inner JSON escaped
            // as a string.
            var eventMessage = new Dictionary<string, string>();
            if (args is PatternListChangedEventArgs)
            {
                eventMessage["Payload"] = JsonConvert.SerializeObject(args);
                eventMessage["EventType"] = "PatternListChangedEvent";
            }
            else if (args is ICPDataRecievedEventArg)
            {
                eventMessage["Payload"] = JsonConvert.SerializeObject(args);
                eventMessage["EventType"] = "ICPDataRecievedEvent";
            }
            else if (args is LaserPropertyChangedEventArgs)
            {
                eventMessage["Payload"] = JsonConvert.SerializeObject(args);
                eventMessage["EventType"] = "LaserPropertyChangedEvent";
            }
            else if (args is ExperimentUpdateEventArgs)
            {
                eventMessage["Payload"] = JsonConvert.SerializeObject(args);
                eventMessage["EventType"] = "ExperimentUpdateEvent";
            }
            else if (args is GenericEventArgs)
            {
                eventMessage["Payload"] = JsonConvert.SerializeObject(args);
                eventMessage["EventType"] = "GenericEvent";
            }
            else
            {
                // Any other EventArgs, such as a plain one, sends an empty payload with the
                // generic type name.
                eventMessage["Payload"] = "";
                eventMessage["EventType"] = "Event";
            }

            var av2EventMessage = JsonConvert.SerializeObject(eventMessage);
            // Broadcasts through the hub context because this runs outside any client call;
            // clients receive the message through the dynamic method name AV2Event.
            await GlobalHost.ConnectionManager.GetHubContext<AV2Hub>().Clients.All.AV2Event(av2EventMessage);
        }
    }
}
