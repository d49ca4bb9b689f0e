/*
 * Contract for a step that maps a designed activity onto cmdlet parameters.
 */
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public interface IActivityFinalizer
    {
        void FinalizeActivity(IFinalizeContext context);
    }
}
