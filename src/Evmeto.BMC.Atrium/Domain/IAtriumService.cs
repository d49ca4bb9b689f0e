/*
 * Operations the cmdlets and discovery steps use against an Atrium server: creating, updating,
 * removing and reading instances, and listing namespaces, classes, datasets and class attributes.
 */
using System.Collections.Generic;
using System.Management.Automation;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;

namespace Evmeto.BMC.Atrium.Domain
{
    public interface IAtriumService
    {
        /// <summary>
        /// Returns a string, which New-AtriumInstance writes as its output.
        /// </summary>
        string NewInstance(string strNamespace, string strClass, string dataset, IDictionary<string, object> values);

        void RemoveInstance(string strNamespace, string strClass, string dataset, string instanceId);

        void SetInstance(string strNamespace, string strClass, string dataset, string instanceId, IDictionary<string, object> values);

        /// <summary>
        /// The filter overload is used by the Filters search mode.
        /// </summary>
        IEnumerable<PSObject> GetInstances(string strNamespace, string strClass, string dataset, string orderBy, bool ascendingOrder, uint offset, uint limit, IEnumerable<FilterDescriptor> filters);

        /// <summary>
        /// The query overload serves both the Query mode and the per-id queries built by
        /// Get-AtriumInstance.
        /// </summary>
        IEnumerable<PSObject> GetInstances(string strNamespace, string strClass, string dataset, string orderBy, bool ascendingOrder, uint offset, uint limit, string query);

        IEnumerable<string> ListNamespaces();

        IEnumerable<string> ListClassNames(string strNamespace);

        IEnumerable<string> ListDatasets();

        IEnumerable<AttributeInfo> ListAttributes(string strNamespace, string strClass);
    }
}
