/*
 * Turns a designed Get activity into a call of Get-AtriumInstance. It requires namespace, class
 * and search mode in the activity properties, then binds the common parameters. After that it
 * binds exactly one of Query, InstanceId or Filters, based on the mode, which also serves as the
 * parameter set name.
 */
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Exceptions;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class GetInstanceFinalizer : ActivityFinalizer
    {
        /// <summary>
        /// Filled from the properties on each `FinalizeActivity` call, so they hold the values from
        /// the latest call.
        /// </summary>
        private string _namespaceId;
        private string _classId;

        public GetInstanceFinalizer(IAtriumService atriumService)
            :base(atriumService)
        {
        }

        public override void FinalizeActivity(IFinalizeContext context)
        {
            context.Properties.TryGetValue(Names.Namespace, out _namespaceId);
            if (_namespaceId.IsNullOrEmpty())
                throw ExceptionFactory.RequiredParameterException(Names.Namespace);

            context.Properties.TryGetValue(Names.ClassName, out _classId);
            if (_classId.IsNullOrEmpty())
                throw ExceptionFactory.RequiredParameterException(Names.ClassName);

            context.Properties.TryGetValue(Names.SearchBy, out string searchBy);
            if (searchBy.IsNullOrEmpty())
                throw ExceptionFactory.RequiredParameterException(Names.SearchBy);

            // Left side is the cmdlet parameter, right side the designer property: for example
            // `Dataset` ← "Dataset ID" and `OrderBy` ← "Order By". Namespace and class are fixed
            // constants, not activity inputs.
            var parameterSet = context.UseParameterSet(searchBy)
                .SetParameter(Names.Namespace).ToConstantValue(_namespaceId)
                .SetParameter("Class").ToConstantValue(_classId)
                .SetParameter("Dataset").ToParameter(Names.DatasetName)
                .SetParameter(Names.Connection).ToParameter(Names.Connection)
                .SetParameter(Names.Offset).ToParameter(Names.Offset)
                .SetParameter(Names.Limit).ToParameter(Names.Limit)
                .SetParameter(Names.Ascending).ToParameter(Names.Ascending)
                .SetParameter("OrderBy").ToParameter(Names.OrderBy);

            if (searchBy.Equals(Names.Query))
            {
                parameterSet.SetParameter(Names.Query).ToParameter(Names.Query);
                return;
            }

            if (searchBy.Equals(Names.InstanceId))
            {
                parameterSet.SetParameter("InstanceId").ToParameter(Names.InstanceId);
                return;
            }

            // Any mode other than Query or Instance ID binds `Filters` to a filter expression
            // formatted for PowerShell.
            var formatProvider = new PowerShellFormatProvider();
            parameterSet.SetParameter("Filters").ToFilterExpression(formatProvider);
        }
    }
}
