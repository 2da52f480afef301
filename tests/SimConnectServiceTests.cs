/*
 * Runs SimConnectService against the stub simulator. Each test writes a temporary aircraft file,
 * points SIMCONNECT_STANDIN at it, connects through the container and collects every
 * MessageReceived line, calling NotifyMessage in place of the window.
 */
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Simulator.SimConnectInterface;

namespace Seltera.Pegasus.Simulator.Tests;

// The tests that set SIMCONNECT_STANDIN stay in this one class, so that none runs beside another.
public class SimConnectServiceTests : IDisposable
{
    private readonly string aircraft = Path.GetTempFileName();
    private readonly List<string> messages = [];

    public SimConnectServiceTests()
    {
        // The stub reads these name=value lines on each data request; a requested name missing
        // here yields an exception message instead of data.
        File.WriteAllLines(aircraft, ["Livery Name=Test Livery", "Plane Latitude=47.25", "Plane Longitude=8.5", "Plane Altitude=433.5"]);
        Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN", aircraft);
    }

    public void Dispose() => File.Delete(aircraft);

    private ISimConnectService Connect(nint? windowHandle)
    {
        var services = new ServiceCollection();
        services.AddWindowsSimulatorServices();
        var service = services.BuildServiceProvider().GetRequiredService<ISimConnectService>();
        service.MessageReceived += (_, message) => messages.Add(message);
        service.WindowHandle = windowHandle;
        service.Connect();
        return service;
    }

    [Fact]
    public void ReportsTheUserAircraftOnce()
    {
        var service = Connect(1);
        service.NotifyMessage();
        service.NotifyMessage();
        Assert.Equal([$"1: Test Livery {433.5} {47.25} {8.5}"], messages);
    }

    [Fact]
    public void StaysDisconnectedWithoutAWindowOrASimulator()
    {
        Connect(null).NotifyMessage();
        var service = Connect(1);
        // With the file gone, the stub reports quit on the next receive and throws on the one
        // after. Neither may surface as a message or an exception, and reconnecting fails in the
        // stub's constructor.
        File.Delete(aircraft);
        service.NotifyMessage();
        service.NotifyMessage();
        Connect(1).NotifyMessage();
        Assert.Empty(messages);
    }

    [Fact]
    public void DisconnectEndsTheConnection()
    {
        var service = Connect(1);
        service.Disconnect();
        service.NotifyMessage();
        Assert.Empty(messages);
    }
}
