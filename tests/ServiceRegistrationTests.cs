/*
 * Checks that AddWindowsSimulatorServices maps ISimConnectService to SimConnectService, and that
 * each connector interface resolves to the same instance on every request.
 */
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Simulator.FsuipcInterface;
using Seltera.Pegasus.Simulator.SimConnectInterface;

namespace Seltera.Pegasus.Simulator.Tests;

public class ServiceRegistrationTests
{
    [Fact]
    public void EveryConsumerSharesOneInstanceOfEachConnector()
    {
        var services = new ServiceCollection();
        services.AddWindowsSimulatorServices();
        var provider = services.BuildServiceProvider();

        var simConnect = provider.GetRequiredService<ISimConnectService>();
        Assert.IsType<SimConnectService>(simConnect);
        // Two resolutions giving one object show a singleton registration; a transient one would
        // fail here.
        Assert.Same(simConnect, provider.GetRequiredService<ISimConnectService>());
        Assert.Same(provider.GetRequiredService<IFsuipcService>(), provider.GetRequiredService<IFsuipcService>());
    }
}
