/*
 * Contract for a step that builds an activity's design-time parameters.
 */
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public interface IActivityDesigner
    {
        void DesignActivity(IDesignContext context);
    }
}
