/*
 * Design-time step for the Get activity. It offers a Search By choice that defaults to Filters,
 * adds paging and sorting parameters, lists order-by values from the class's attribute names
 * sorted alphabetically, exposes those attributes as outputs, and then adds the input that the
 * chosen search mode needs.
 */
using System.Linq;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class GetInstanceDesigner : ActivityDesigner
    {
        public GetInstanceDesigner(IAtriumService atriumService) 
            : base(atriumService)
        {
        }

        protected override void FinalizeDesign(IDesignContext context)
        {
            var searchBy = context.Properties.GetValueOrDefault(Names.SearchBy) ?? "Filters";
            // The three offered values match the parameter set names of Get-AtriumInstance, and
            // the finalizer passes them through as the set name.
            context.AddDiscovery(Names.SearchBy).WithValue(searchBy).WithValues("Filters", "Instance ID", "Query");

            context.AddParameter(Names.Offset).WithDataType(typeof(int));
            context.AddParameter(Names.Limit).WithDataType(typeof(int));
            context.AddParameter(Names.Ascending).WithDataType(typeof(bool)).WithDefaultValue(true);

            var attributes = ListAttributes();
            context.AddParameter(Names.OrderBy).WithDataType(typeof(string)).WithValues(attributes.Select(x => x.Name).OrderBy(x => x));
            context.AddOutputRange(attributes);

            // Query is mandatory but may be empty; each mode returns after adding its input, and
            // any unlisted mode adds nothing more.
            if (searchBy.Equals(Names.Query))
            {
                context.AddParameter(Names.Query).IsMandatory().WithDataType(typeof(string)).AllowEmptyString(true);
                return;
            }

            if (searchBy.Equals(Names.InstanceId))
            {
                context.AddParameter(Names.InstanceId).WithDataType(typeof(string));
                return;
            }

            if (searchBy.Equals("Filters"))
            {
                context.AddFilterRange(attributes);
            }
        }
    }
}
