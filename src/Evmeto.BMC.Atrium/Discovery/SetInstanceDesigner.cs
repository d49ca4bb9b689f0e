/*
 * Design-time step for the Set activity: adds a mandatory Instance ID plus one dynamic parameter
 * per mutable attribute.
 */
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class SetInstanceDesigner : ActivityDesigner
    {
        public SetInstanceDesigner(IAtriumService atriumService) 
            : base(atriumService)
        {
        }

        protected override void FinalizeDesign(IDesignContext context)
        {
            context.AddParameter(Names.InstanceId).IsMandatory();

            var attributes = ListMutableAttributes(NamespaceName, ClassName);

            // Unlike New, no attribute is mandatory, so an update may change any subset.
            foreach (var attribute in attributes)
            {
                context.AddParameter(attribute).IsDynamic();
            }
        }
    }
}
