using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    /// <summary>
    /// Drives design-time discovery in order: Namespace, then Class ID, then Connection and Dataset
    /// ID. Each step appears only once the one before it has a value.
    /// </summary>
    public abstract class ActivityDesigner : IActivityDesigner
    {
        private readonly IAtriumService _atriumService;
        /// <summary>
        /// Lazy, so namespaces and datasets are each fetched at most once per designer, and only
        /// when first needed.
        /// </summary>
        private readonly Lazy<List<string>> _namespaceList;
        private readonly Lazy<List<string>> _datasetList;

        /// <summary>
        /// System attributes in Remedy are core attributes which cannot be modified,
        /// and have no specific type declared.
        /// </summary>
        private static readonly List<string> RemedySystemAttributes = new List<string>
        {
            "OBJSTR_ATTR_ID_INSTANCE_ID",
            "OBJSTR_ATTR_ID_DATA_SET_ID",
            "OBJSTR_ATTR_ID_CREATE_DATE",
            "OBJSTR_ATTR_ID_MODIFIED_DATE"
        };

        protected abstract void FinalizeDesign(IDesignContext context);

        protected ActivityDesigner(IAtriumService atriumService)
        {
            _atriumService = EnsureArg.IsNotNull(atriumService, "atriumService");
            _namespaceList = new Lazy<List<string>>(() => atriumService.ListNamespaces().ToList());
            _datasetList = new Lazy<List<string>>(() => atriumService.ListDatasets().ToList());
        }

        public virtual void DesignActivity(IDesignContext context)
        {
            NamespaceName = context.Properties.GetValueOrDefault("Namespace");

            context.AddDiscovery("Namespace")
                .WithValues(_namespaceList.Value)
                .WithValue(NamespaceName);

            // Without a namespace, only the namespace list is offered and no class list is
            // requested.
            if (NamespaceName.IsNullOrEmpty())
            {
                return;
            }

            // A changed namespace clears the class choice, because the old class may not exist in
            // the new namespace.
            ClassName = context.HasPropertyChanged("Namespace")
                            ? string.Empty
                            : context.Properties.GetValueOrDefault("Class ID");

            var classList = ListClasses(NamespaceName);

            context.AddDiscovery("Class ID")
                .WithValue(ClassName)
                .WithValues(classList);

            // Connection, Dataset ID and the subclass parameters are added only after a class is
            // chosen.
            if (ClassName.IsNullOrEmpty())
            {
                return;
            }

            context.AddParameter("Connection")
                .WithDataType(typeof(Hashtable))
                .IsMandatory(true);

            context.AddParameter("Dataset ID")
                .WithValues(_datasetList.Value)
                .IsMandatory(true);

            // Runs last, so subclasses can rely on NamespaceName and ClassName both being set.
            FinalizeDesign(context);
        }

        public string NamespaceName { get; private set; }
        public string ClassName { get; private set; }

        public IEnumerable<string> ListClasses(string nameSpace)
        {
            return _atriumService.ListClassNames(nameSpace);
        }

        /// <summary>
        /// Uses NamespaceName and ClassName from the latest DesignActivity call.
        /// </summary>
        public ICollection<AttributeInfo> ListAttributes()
        {
            return _atriumService.ListAttributes(NamespaceName, ClassName).ToList();
        }

        /// <summary>
        /// Helper method to return a list of valid attributes for a namespace+class combination.
        /// This should be used to get a list of attributes for Set-* commands, where the attribute ID
        /// must also be a valid entry mode. By default, the attributes on Class 'Computer System' in
        /// the AST dataset includes the System Mapping Attribte, CreateDate and ModifiedDate Attributes
        /// which cannot be modified.
        /// </summary>
        public IEnumerable<AttributeInfo> ListMutableAttributes(string namespaceName, string className)
        {
            // The service is called when this method runs, but the filters run only on
            // enumeration. Both the listed system attributes and anything IsMutable rejects are
            // excluded.
            return _atriumService.ListAttributes(namespaceName, className)
                .Where(x => x.IsMutable())
                .Where(x => !RemedySystemAttributes.Contains(x.Id));
        }
    }
}
