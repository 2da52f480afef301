/*
 * Registers the Windows simulator services as singletons, so every resolver shares one SimConnect
 * and one FSUIPC service instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Simulator.FsuipcInterface;
using Seltera.Pegasus.Simulator.SimConnectInterface;

namespace Seltera.Pegasus.Simulator;


public static class ServiceRegistrationExtensions
{
    public static void AddWindowsSimulatorServices(this IServiceCollection services)
    {
        services.AddSingleton<ISimConnectService, SimConnectService>();
        services.AddSingleton<IFsuipcService, FsuipcService>();
    }
}
