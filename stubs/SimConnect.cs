// Stands in for the flight simulator and its SimConnect client library, which exist only on
// Windows. The simulator runs while the file named by SIMCONNECT_STANDIN exists; each line of it,
// "Simulation Variable Name=value", gives one variable of the user aircraft.
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.FlightSimulator.SimConnect;

public enum SIMCONNECT_DATATYPE { FLOAT64, STRING256 }

public enum SIMCONNECT_PERIOD { ONCE }

public enum SIMCONNECT_DATA_REQUEST_FLAG { DEFAULT }

public class SIMCONNECT_RECV { }

public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV { }

public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV { }

public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
{
    public uint dwRequestID;
    public object[] dwData = [];
}

public class SimConnect : IDisposable
{
    public const uint SIMCONNECT_UNUSED = uint.MaxValue;

    private readonly string path;
    // Messages wait here until ReceiveMessage raises them, as the real library's do.
    private readonly Queue<Action> messages = new();
    private readonly Dictionary<Enum, List<string>> definitions = [];
    private readonly Dictionary<Enum, Type> structs = [];
    private bool quit;

    public event Action<SimConnect, SIMCONNECT_RECV_OPEN>? OnRecvOpen;
    public event Action<SimConnect, SIMCONNECT_RECV>? OnRecvQuit;
    public event Action<SimConnect, SIMCONNECT_RECV_SIMOBJECT_DATA>? OnRecvSimobjectData;
    public event Action<SimConnect, SIMCONNECT_RECV_EXCEPTION>? OnRecvException;

    /// <summary>
    /// hWnd and userEventWin32 are ignored here. The real library posts that user message to the
    /// window when data waits, but this stub never posts it, so messages are raised only when the
    /// caller calls ReceiveMessage.
    /// </summary>
    public SimConnect(string name, nint hWnd, uint userEventWin32, WaitHandle? eventHandle, uint configIndex)
    {
        path = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN") ?? "";
        if (!File.Exists(path)) throw new COMException("No simulator is running.");
        messages.Enqueue(() => OnRecvOpen?.Invoke(this, new SIMCONNECT_RECV_OPEN()));
    }

    /// <summary>
    /// Units, data type, epsilon and datum id are ignored, so values are not converted between
    /// units, unlike in the real library.
    /// </summary>
    public void AddToDataDefinition(Enum defineId, string datumName, string? unitsName, SIMCONNECT_DATATYPE datumType, float epsilon, uint datumId)
    {
        definitions.TryAdd(defineId, []);
        definitions[defineId].Add(datumName);
    }

    public void RegisterDataDefineStruct<T>(Enum defineId) => structs[defineId] = typeof(T);

    public void RequestDataOnSimObject(Enum requestId, Enum defineId, uint objectId, SIMCONNECT_PERIOD period, SIMCONNECT_DATA_REQUEST_FLAG flags, uint origin, uint interval, uint limit)
    {
        var values = File.ReadLines(path).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[^1]);
        var data = Activator.CreateInstance(structs[defineId])!;
        var fields = data.GetType().GetFields();
        var names = definitions[defineId];
        for (var i = 0; i < names.Count; i++)
        {
            if (!values.TryGetValue(names[i], out var value))
            {
                messages.Enqueue(() => OnRecvException?.Invoke(this, new SIMCONNECT_RECV_EXCEPTION()));
                return;
            }
            fields[i].SetValue(data, Convert.ChangeType(value, fields[i].FieldType, CultureInfo.InvariantCulture));
        }
        var message = new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = Convert.ToUInt32(requestId), dwData = [data] };
        messages.Enqueue(() => OnRecvSimobjectData?.Invoke(this, message));
    }

    public void ReceiveMessage()
    {
        // A simulator that has quit sends its quit message once; a receive after it fails.
        if (quit) throw new COMException("The simulator has quit.");
        if (!File.Exists(path))
        {
            messages.Clear();
            quit = true;
            OnRecvQuit?.Invoke(this, new SIMCONNECT_RECV());
            return;
        }
        while (messages.TryDequeue(out var raise)) raise();
    }

    public void Dispose() => messages.Clear();
}
