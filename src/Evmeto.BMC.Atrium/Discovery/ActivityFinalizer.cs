/*
 * Serves as the base for finalize-time activity handlers: subclasses implement FinalizeActivity
 * and can read a class's attributes through the Atrium service given to the constructor, which
 * rejects null.
 */
using System.Collections.Generic;
using EnsureThat;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public abstract class ActivityFinalizer : IActivityFinalizer
    {
        private readonly IAtriumService _atriumService;

        public abstract void FinalizeActivity(IFinalizeContext context);

        protected ActivityFinalizer(IAtriumService atriumService)
        {
            _atriumService = EnsureArg.IsNotNull(atriumService, "atriumService");
        }

        /// <summary>
        /// Returns the attributes exactly as the service reports them, without the mutable-only
        /// filtering the designer applies.
        /// </summary>
        public IEnumerable<AttributeInfo> ListAttributes(string namespaceName, string className)
        {
            return _atriumService.ListAttributes(namespaceName, className);
        }
    }
}
