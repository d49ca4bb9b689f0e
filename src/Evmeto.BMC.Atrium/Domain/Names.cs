/*
 * String constants shared by cmdlets and discovery steps: cmdlet names, `Connection` hashtable
 * keys, and display names of activity properties and parameters.
 */
namespace Evmeto.BMC.Atrium.Domain
{
    public static class Names
    {
        public const string NewAtriumInstance = "New-AtriumInstance";
        public const string SetAtriumInstance = "Set-AtriumInstance";
        public const string GetAtriumInstance = "Get-AtriumInstance";
        public const string RemoveAtriumInstance = "Remove-AtriumInstance";

        /// <summary>
        /// Keys read from the `Connection` hashtable by the command base class.
        /// </summary>
        public const string AtriumServer = "AtriumServer";
        public const string Username = "UserName";
        public const string Password = "Password";
        public const string Authentication = "Authentication";
        public const string LicenseKey = "LicenseKey";

        /// <summary>
        /// Display names with spaces; "Instance ID" and "Query" also serve as parameter set names
        /// of Get-AtriumInstance, so renaming them changes which set is chosen.
        /// </summary>
        public const string InstanceId = "Instance ID";
        public const string Connection = "Connection";
        public const string Namespace = "Namespace";
        public const string ClassName = "Class ID";
        public const string DatasetName = "Dataset ID";
        public const string SearchCriteria = "Search Criteria";
        public const string Offset = "Offset";
        public const string Limit = "Limit";
        public const string OrderBy = "Order By";
        public const string Ascending = "Ascending";

        /// <summary>
        /// The values offered for Search By are matched against `Query` and `InstanceId` here.
        /// </summary>
        public const string SearchBy = "Search By";
        public const string Query = "Query";
    }
}
