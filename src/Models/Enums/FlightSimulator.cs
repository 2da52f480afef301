/*
 * Enum type of the FlightSimulator value that ISimConnectService exposes.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum FlightSimulator
{
}
