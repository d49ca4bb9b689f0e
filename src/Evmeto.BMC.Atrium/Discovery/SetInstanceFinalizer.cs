/*
 * Maps a designed Set activity onto Set-AtriumInstance. Namespace and class must be present in the
 * properties or a required-parameter exception is thrown, and they become constants. Connection,
 * dataset and instance id come from activity inputs, and the attribute inputs are gathered into
 * the `Values` hashtable expression.
 */
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Exceptions;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class SetInstanceFinalizer : ActivityFinalizer
    {
        public SetInstanceFinalizer(IAtriumService atriumService) 
            : base(atriumService)
        {
        }

        public override void FinalizeActivity(IFinalizeContext context)
        {
            context.Properties.TryGetValue(Names.Namespace, out string ns);
            if (ns.IsNullOrEmpty())
                throw ExceptionFactory.RequiredParameterException(Names.Namespace);

            context.Properties.TryGetValue(Names.ClassName, out string cls);
            if (cls.IsNullOrEmpty())
                throw ExceptionFactory.RequiredParameterException(Names.ClassName);

            var formatProvider = new PowerShellFormatProvider();

            // `Values` is formatted for PowerShell by `PowerShellFormatProvider`, matching the
            // Hashtable parameter of Set-AtriumInstance.
            context.UseParameterSet("Default")
                .SetParameter(Names.Namespace).ToConstantValue(ns)
                .SetParameter("Class").ToConstantValue(cls)
                .SetParameter(Names.Connection).ToParameter(Names.Connection)
                .SetParameter("Dataset").ToParameter(Names.DatasetName)
                .SetParameter("InstanceId").ToParameter(Names.InstanceId)
                .SetParameter("Values").ToHashTableExpression(formatProvider);
        }
    }
}
