/*
 * Tests call the add-in's hub directly, as a client would, through its connection callbacks and
 * its experiment-file reader. The connected ids and the count-change event are static, so the hub,
 * the State panel and the test share one list. The first test connects, reconnects and
 * disconnects, in that order.
 */
namespace IoLink.Tests
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Hubs;
    using Xunit;

    /// <summary>
    /// Drives the add-in's hub as its clients do.
    /// </summary>
    public class AV2HubTests
    {
        /// <summary>Connections are counted once each and the panel's count follows.</summary>
        [Fact]
        public async Task ConnectReconnectAndDisconnectKeepTheConnectionCount()
        {
            var changes = 0;
            var state = new State();
            var hub = new IoLinkAddin.AV2Hub { Context = new HubCallerContext("client-1") };
            IoLinkAddin.AV2Hub.ConnectionCountChanged += (sender, args) => changes++;

            await hub.OnConnected();
            // The same connection id reconnects, so the list must still hold one entry, not two.
            await hub.OnReconnected();
            Assert.Equal(new[] { "client-1" }, IoLinkAddin.AV2Hub.ConnectedUser.Ids);
            Assert.Equal(1, state.ConnectionCount);

            await hub.OnDisconnected(true);
            Assert.Empty(IoLinkAddin.AV2Hub.ConnectedUser.Ids);
            Assert.Equal(0, state.ConnectionCount);
            Assert.Equal(3, changes);
        }

        /// <summary>A client reads an experiment file in the application data folder, and no file outside it.</summary>
        [Fact]
        public void GetExperimentFileReadsOnlyFilesInTheApplicationDataFolder()
        {
            var hub = new IoLinkAddin.AV2Hub();
            // CreateDirectory returns the existing folder if there is one, so the write below
            // always has a folder.
            var folder = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            var path = Path.Combine(folder, Path.GetRandomFileName());
            // GetTempFileName creates a real file in the temp folder, outside application data.
            var outside = Path.GetTempFileName();
            File.WriteAllText(path, "experiment");
            File.WriteAllText(outside, "outside");
            try
            {
                Assert.Equal("experiment", hub.GetExperimentFile(path));
                Assert.Equal("File does not exist", hub.GetExperimentFile(outside));
            }
            finally
            {
                File.Delete(path);
                File.Delete(outside);
            }

            // Once the file is deleted, the reply matches the one for the outside file.
            Assert.Equal("File does not exist", hub.GetExperimentFile(path));
        }
    }
}
