// Stands in for the MLog server: runs it for a person until Ctrl+C.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MLogApi
{
    public static class Program
    {
        public static async Task Main()
        {
            await using (var server = await MLogServer.StartAsync(LogLevel.Information))
            {
                Console.WriteLine($"MLog server stand-in on {server.Address}, data from {MLogServer.SeedPath}");
                Console.WriteLine("Users: installer / installer123 (installer), installer2 / installer234 (installer of another tenant), customer / customer123 (not an installer)");
                await server.WaitForShutdownAsync();
            }
        }
    }
}
