using System;
using System.IO;
using System.Threading.Tasks;
using MLogApi;
using Xamarin.Essentials;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// Starts the MLog server stand-in once, in-process, with the device's storage in a fresh
    /// folder. Test classes join with [Collection(MLogServerFixture.Collection)].
    /// </summary>
    public sealed class MLogServerFixture : IAsyncLifetime
    {
        public const string Collection = "MLog server";

        readonly string folder = Path.Combine(Path.GetTempPath(), "mlog-tests-" + Guid.NewGuid().ToString("N"));

        public MLogServer Server { get; private set; }

        public async Task InitializeAsync()
        {
            DeviceStorage.Folder = folder;
            Server = await MLogServer.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await Server.DisposeAsync();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    [CollectionDefinition(MLogServerFixture.Collection)]
    public class MLogServerCollection : ICollectionFixture<MLogServerFixture>
    {
    }
}
