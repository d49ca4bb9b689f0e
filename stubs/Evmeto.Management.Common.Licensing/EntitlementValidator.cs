// Stand-in for the maker's licence check (Evmeto.Management.Common.Licensing.Validator, not served). Its licence
// server can't be had, so it refuses every key: nothing behind the check runs through it.
using System;

namespace Evmeto.Management.Common.Licensing.Validator
{
    public class EntitlementValidator
    {
        public EntitlementValidator(string licenseKey)
        {
        }

        public void Validate(string moduleId)
        {
            throw new UnauthorizedAccessException(
                $"The licence key is not entitled to module {moduleId}: this stand-in of the licence check refuses every key.");
        }
    }
}
