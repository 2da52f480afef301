/*
 * Contract for the FSUIPC connector; the registration test expects one shared instance.
 */
namespace Seltera.Pegasus.Simulator.FsuipcInterface;

public interface IFsuipcService
{
}
