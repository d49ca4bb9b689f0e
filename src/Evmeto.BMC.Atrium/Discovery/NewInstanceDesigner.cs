/*
 * Design-time step for the New activity: adds one dynamic parameter per mutable attribute of the
 * chosen namespace and class, and marks some of them mandatory.
 */
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class NewInstanceDesigner : ActivityDesigner
    {
        public NewInstanceDesigner(IAtriumService atriumService) 
            : base(atriumService)
        {
        }

        protected override void FinalizeDesign(IDesignContext context)
        {
            var attributes = ListMutableAttributes(NamespaceName, ClassName);

            foreach (var attribute in attributes)
            {
                // Mandatory only when the entry mode is Required and there is no default, so a
                // required attribute that has a default stays optional.
                var isRequired = attribute.EntryMode == EntryMode.Required && attribute.DefaultValue == RemedyValue.Null;

                context.AddParameter(attribute).IsDynamic().IsMandatory(isRequired);
            }
        }
    }
}
