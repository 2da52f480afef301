/*
 * Class that implements IFsuipcService, the FSUIPC connector contract.
 */
namespace Seltera.Pegasus.Simulator.FsuipcInterface;

public class FsuipcService : IFsuipcService
{
}
