using Evmeto.IntegrationModule.Discovery;
using PluginDiscoveryContext = Evmeto.IntegrationModule.Discovery.IDesignContext;

namespace Evmeto.BMC.Atrium.Discovery
{
    public interface IActivityDesigner
    {
        void DesignActivity(PluginDiscoveryContext context);
    }
}
