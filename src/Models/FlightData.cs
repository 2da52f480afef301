/*
 * Type of the data that ISimConnectService.GetData returns.
 */
namespace Seltera.Pegasus.Models;

public class FlightData
{
}
