/*
 * Connects to the flight simulator through SimConnect, which posts WmUserSimConnect messages to
 * the window in WindowHandle. When such a message arrives, NotifyMessage must be called so
 * ReceiveMessage dispatches the handlers attached in Connect. The open handler registers a
 * four-field aircraft definition and requests it once. The data handler casts the reply to
 * Aircraft and raises MessageReceived with one formatted line. The simConnect field is the only
 * shared state: it is null whenever no connection exists, and a quit message or a failed receive
 * disposes it.
 */
using System.Runtime.InteropServices;
using Microsoft.FlightSimulator.SimConnect;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Simulator.SimConnectInterface;

public class SimConnectService : ISimConnectService
{
    public nint? WindowHandle { get; set; }

    public FlightSimulator FlightSimulator => throw new NotSupportedException();

    public string ConnectorVersion => throw new NotSupportedException();

    public event EventHandler<string>? MessageReceived;

    /// <summary>
    /// 0x0402 is the Win32 WM_USER base of 0x0400 plus 2, so the message id falls in the
    /// application-private range.
    /// </summary>
    public const int WmUserSimConnect = 0x0402;

    private enum DEFINITIONS
    {
        Aircraft = 1
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct Aircraft
    {
        /// <summary>
        /// Together with Pack = 1, the 256-character inline string matches STRING256, so the three
        /// doubles start right after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string liveryName;
        public double latitude;
        public double longitude;
        public double altitude;
    }

    private SimConnect? simConnect;

    /// <summary>
    /// Any exception from receiving drops the connection instead of reaching the caller.
    /// </summary>
    private void MessagePumpManager_MessageReceived(object? sender, EventArgs e)
    {
        try
        {
            ReceiveSimConnectMessage();
        }
        catch
        {
            Disconnect();
        }
    }

    public void Connect()
    {
        // Without a window handle there is nowhere for messages to go, so no connection is
        // attempted.
        if (WindowHandle is null) return;
        // A connection that is already open is released before it is replaced.
        Disconnect();
        try
        {
            simConnect = new SimConnect("Pegasus", WindowHandle.Value, WmUserSimConnect, null, 0);

            simConnect.OnRecvOpen += SimConnect_OnRecvOpen;
            simConnect.OnRecvQuit += SimConnect_OnRecvQuit;
            simConnect.OnRecvSimobjectData += SimConnect_OnRecvSimobjectData;
            simConnect.OnRecvException += SimConnect_OnRecvException;
        }
        catch (COMException)
        {
            // Leaving the field null turns later calls into no-ops; exceptions other than
            // COMException still propagate.
            simConnect = null;
        }
    }

    private void SimConnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
    {
    }

    private void SimConnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
    {
        // The cast works only because the request used the Aircraft definition registered when the
        // connection opened.
        Aircraft result = (Aircraft)data.dwData[0];
        // The request id here is 1, the Aircraft value used as the request id in the open handler.
        MessageReceived?.Invoke(this, $"{data.dwRequestID}: {result.liveryName} {result.altitude} {result.latitude} {result.longitude}");
    }


    public void Disconnect()
    {
        if (simConnect != null)
        {
            simConnect.Dispose();
            // Clearing the field makes repeated Disconnect calls harmless and turns NotifyMessage
            // into a no-op.
            simConnect = null;
        }
    }

    public void NotifyMessage()
    {
        ReceiveSimConnectMessage();
    }

    private void ReceiveSimConnectMessage()
    {
        simConnect?.ReceiveMessage();
    }


    private void SimConnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
    {
        Console.WriteLine(data);
        Disconnect();
    }

    private void SimConnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
    {
        // The handler can run after Disconnect has cleared the field, so it stops there.
        if (simConnect == null) return;

        // The four fields must be added in the same order and types as the Aircraft layout: a
        // 256-character string, then three doubles.
        simConnect.AddToDataDefinition(DEFINITIONS.Aircraft, "Livery Name", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.Aircraft, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.Aircraft, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.Aircraft, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

        // Registering the struct lets the received data be cast to Aircraft rather than read as raw
        // bytes.
        simConnect.RegisterDataDefineStruct<Aircraft>(DEFINITIONS.Aircraft);

        Console.WriteLine(data);

        // Object id 0 is the user's aircraft, and ONCE yields a single data callback per opened
        // connection.
        simConnect.RequestDataOnSimObject(DEFINITIONS.Aircraft, DEFINITIONS.Aircraft, 0, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
    }


    public void ProcessData()
    {
        throw new NotSupportedException();
    }

    public FlightData GetData()
    {
        throw new NotSupportedException();
    }
}
