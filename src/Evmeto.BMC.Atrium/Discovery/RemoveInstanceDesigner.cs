/*
 * Design-time step for the Remove activity, whose only added input is a mandatory Instance ID.
 */
using Evmeto.BMC.Atrium.Domain;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class RemoveInstanceDesigner : ActivityDesigner
    {
        public RemoveInstanceDesigner(IAtriumService atriumService) 
            : base(atriumService)
        {
        }

        protected override void FinalizeDesign(IDesignContext context)
        {
            context.AddParameter(Names.InstanceId).IsMandatory();
        }
    }
}
