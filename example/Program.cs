using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Simulator;
using Seltera.Pegasus.Simulator.SimConnectInterface;

// Does the window owner's part. There is no real window here, so any non-null handle serves.
var services = new ServiceCollection();
services.AddWindowsSimulatorServices();
var simConnect = services.BuildServiceProvider().GetRequiredService<ISimConnectService>();
simConnect.MessageReceived += (_, message) => Console.WriteLine(message);
simConnect.WindowHandle = 1;
simConnect.Connect();
// As the window does when message 0x0402 arrives.
simConnect.NotifyMessage();
simConnect.Disconnect();
