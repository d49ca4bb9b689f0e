// Stand-in for EnsureThat (not served): the argument check that the discovery plug-in calls.
using System;

namespace EnsureThat
{
    public static class EnsureArg
    {
        public static T IsNotNull<T>(T value, string paramName)
            where T : class
        {
            return value ?? throw new ArgumentNullException(paramName);
        }
    }
}
