/*
 * Base class for PowerShell cmdlets that work on instances of one class in a namespace and dataset
 * on an Atrium server. It declares the parameters every such cmdlet shares and reads the
 * `Connection` hashtable for the license key and server credentials. Derived cmdlets call
 * `ValidateLicense` first, then `GetAtriumService` to build the service from the same hashtable,
 * and use `CleanValues` to turn a user-supplied value hashtable into a plain dictionary before
 * sending it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Exceptions;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.Management.Common.Licensing.Validator;

namespace Evmeto.BMC.Atrium.Commands
{
    public abstract class AtriumCommandBase : PSCmdlet
    {
        /// <summary>
        /// Identifier passed to the entitlement validator, so the license key must entitle this
        /// module id.
        /// </summary>
        public const string ModuleId = "0823F186-55E9-4965-8D80-400CC7C75A8C";

        /// <summary>
        /// Used whenever the caller omits `-Namespace`; `ValidateNotNullOrEmpty` rejects an
        /// explicit empty value.
        /// </summary>
        [Parameter(Mandatory = false)]
        [ValidateNotNullOrEmpty]
        public string Namespace { get; set; } = "BMC.CORE";

        /// <summary>
        /// Keys are looked up with the `Names` constants, for example `AtriumServer`, `UserName`,
        /// `Password`, `Authentication` and `LicenseKey`.
        /// </summary>
        [Parameter(Mandatory = true)]
        [ValidateNotNull]
        public Hashtable Connection { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Class { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Dataset { get; set; }

        /// <summary>
        /// A missing or empty `LicenseKey` entry throws a missing-field exception before the
        /// validator is built; otherwise the key is checked against `ModuleId`.
        /// </summary>
        protected void ValidateLicense()
        {
            var converter = new ValueConverter();

            var licenseKey = converter.Convert<string>(Connection[Domain.Names.LicenseKey]);
            if (licenseKey.IsNullOrEmpty())
                throw ExceptionFactory.MissingConnectionFieldException(Domain.Names.LicenseKey);

            var validator = new EntitlementValidator(licenseKey);
            validator.Validate(ModuleId);
        }

        /// <summary>
        /// Server, user name and password are checked in that order, and the first one that is
        /// missing or empty throws, so a hashtable lacking all three reports only the server.
        /// </summary>
        protected IAtriumService GetAtriumService()
        {
            var converter = new ValueConverter();

            var atriumServer = converter.Convert<string>(Connection[Domain.Names.AtriumServer]);
            if (atriumServer.IsNullOrEmpty())
                throw ExceptionFactory.MissingConnectionFieldException(Domain.Names.AtriumServer);

            var userName = converter.Convert<string>(Connection[Domain.Names.Username]);
            if (userName.IsNullOrEmpty())
                throw ExceptionFactory.MissingConnectionFieldException(Domain.Names.Username);

            var password = converter.Convert<string>(Connection[Domain.Names.Password]);
            if (password.IsNullOrEmpty())
                throw ExceptionFactory.MissingConnectionFieldException(Domain.Names.Password);

            // Authentication is optional, and a missing entry becomes an empty string instead of
            // throwing.
            var authentication= converter.Convert<string>(Connection[Names.Authentication]) ?? string.Empty;

            return new AtriumService()
            {
                AtriumServer = atriumServer,
                UserName = userName,
                Password = password,
                Authentication = authentication,
            };
        }

        /// <summary>
        /// Each key becomes its `ToString()` form and each `PSObject` value is unwrapped to its
        /// base object, so `@{ Name = $x }` with `$x` wrapping "abc" yields "Name" → "abc". If two
        /// keys give the same string, only one value survives.
        /// </summary>
        protected IDictionary<string, object> CleanValues(Hashtable rawValues)
        {
            var result = new Dictionary<string, object>();

            foreach (var key in rawValues.Keys)
            {
                var value = rawValues[key];
                result[key.ToString()] = value is PSObject ps ? ps.BaseObject : value;
            }

            return result;
        }
    }
}
