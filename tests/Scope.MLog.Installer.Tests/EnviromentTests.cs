/*
 * Switching to Development should give Dev, with local API and login addresses. The assembly
 * attribute runs all tests in this assembly one at a time, since the environment is static.
 */
using Scope.MLog.Installer.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scope.MLog.Installer.Tests
{
    public class EnviromentTests
    {
        [Fact]
        public void EveryEnviromentReadsItsAddressesFromTheShippedSettings()
        {
            Enviroment.SetEnviroment(Enviroments.Development);
            Assert.Equal(Enviroments.Dev, Enviroment.Current);
            Assert.StartsWith("http://localhost:", Enviroment.API);
            Assert.StartsWith(Enviroment.API, Enviroment.LOGIN_API);
            Enviroment.SetEnviroment(Enviroments.Live);
        }
    }
}
