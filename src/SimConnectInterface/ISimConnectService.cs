/*
 * Contract for the SimConnect connector: set WindowHandle, call Connect, then call NotifyMessage
 * each time the window is notified, and read output from MessageReceived.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Simulator.SimConnectInterface;

public interface ISimConnectService
{
    nint? WindowHandle { get; set; }

    FlightSimulator FlightSimulator { get; }

    string ConnectorVersion { get; }

    event EventHandler<string>? MessageReceived;

    void Connect();

    void Disconnect();

    void NotifyMessage();

    void ProcessData();

    FlightData GetData();
}
