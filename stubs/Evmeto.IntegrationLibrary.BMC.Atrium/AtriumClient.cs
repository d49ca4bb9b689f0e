// Stand-in for the maker's Atrium client (Evmeto.IntegrationLibrary.BMC.Atrium.Client, not served) and for the
// BMC Atrium CMDB server it talks to, which can't be had: the "server" is a local JSON store file, and every change
// is saved to it. See sample-store.json beside this file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evmeto.IntegrationLibrary.BMC.Atrium.Client
{
    public class AtriumClient : IAtriumClient
    {
        private static readonly JsonSerializerSettings StoreSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };

        private string _path;
        private string _user;
        private Store _store;

        public void Open(string server, string userName, string password, string authentication)
        {
            if (!File.Exists(server))
            {
                throw new AtriumException($"Unable to connect to the Atrium server '{server}'.");
            }
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(server), StoreSettings);
            if (!store.Users.Any(x => x.Name == userName && x.Password == password))
            {
                throw new AtriumException($"Authentication failed for the user '{userName}'.");
            }
            _path = server;
            _user = userName;
            _store = store;
        }

        public void Dispose()
        {
            _store = null;
        }

        public IEnumerable<ClassInfo> GetClassList()
        {
            return Connected().Classes.Select(x => new ClassInfo(x.Namespace, x.Name)).ToList();
        }

        public IEnumerable<AttributeInfo> GetAttributeList(ClassInfo classInfo)
        {
            return FindClass(classInfo.NamespaceName, classInfo.ClassName).Attributes;
        }

        public IEnumerable<Instance> GetDatasetList()
        {
            return Connected().Datasets.Select(x =>
            {
                var record = new Instance();
                record.Values["CoreDatasetId"] = new RemedyValue(x, RemedyDataType.Char);
                return record;
            }).ToList();
        }

        public IEnumerable<Instance> GetInstanceList(GetInstanceRequest request)
        {
            var storedClass = FindClass(request.Namespace, request.ClassId);
            var matches = string.IsNullOrWhiteSpace(request.Qualifier) ? _ => true : Qualification.Parse(request.Qualifier);
            IEnumerable<Instance> result = storedClass.Instances
                .Select(x => ToInstance(storedClass, x))
                .Where(x => Equals(x.GetValue(DatasetIdName).Value, request.DatasetId) && matches(x))
                .ToList();
            var sortBy = storedClass.Attributes.FirstOrDefault(x => x.Id == request.SortBy);
            if (sortBy != null)
            {
                var comparer = Comparer<object>.Create(Qualification.Compare);
                result = request.Ascending
                    ? result.OrderBy(x => Qualification.Comparable(x.GetValue(sortBy.Name)), comparer)
                    : result.OrderByDescending(x => Qualification.Comparable(x.GetValue(sortBy.Name)), comparer);
            }
            result = result.Skip((int)request.FirstRetrieve);
            return request.MaxRetrieve == 0 ? result.ToList() : result.Take((int)request.MaxRetrieve).ToList();
        }

        public string CreateInstance(CreateInstanceRequest request)
        {
            var storedClass = FindClass(request.Namespace, request.ClassId);
            var instanceId = "OI-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            var values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase)
            {
                [InstanceIdName] = instanceId,
                [DatasetIdName] = request.DatasetId
            };
            SetValues(storedClass, values, request.AttributeValues);
            storedClass.Instances.Add(values);
            Save();
            return instanceId;
        }

        public void UpdateInstance(UpdateInstanceRequest request)
        {
            var storedClass = FindClass(request.Namespace, request.ClassId);
            SetValues(storedClass, FindInstance(storedClass, request.DatasetId, request.InstanceId), request.AttributeValues);
            Save();
        }

        public void DeleteInstance(DeleteInstanceRequest request)
        {
            var storedClass = FindClass(request.Namespace, request.ClassId);
            storedClass.Instances.Remove(FindInstance(storedClass, request.DatasetId, request.InstanceId));
            Save();
        }

        private const string InstanceIdName = "InstanceId";
        private const string DatasetIdName = "DatasetId";

        private Store Connected() => _store ?? throw new AtriumException("The client is not connected to an Atrium server.");

        private StoredClass FindClass(string namespaceName, string className)
        {
            return Connected().Classes.FirstOrDefault(x => x.Namespace == namespaceName && x.Name == className)
                ?? throw new AtriumException($"The class '{namespaceName}:{className}' does not exist.");
        }

        private static Dictionary<string, JToken> FindInstance(StoredClass storedClass, string datasetId, string instanceId)
        {
            return storedClass.Instances.FirstOrDefault(x => (string)x.GetValueOrDefault(InstanceIdName) == instanceId
                    && (string)x.GetValueOrDefault(DatasetIdName) == datasetId)
                ?? throw new AtriumException($"The instance '{instanceId}' does not exist in the dataset '{datasetId}'.");
        }

        private void SetValues(StoredClass storedClass, Dictionary<string, JToken> values, IEnumerable<AttributeValue> attributeValues)
        {
            foreach (var attributeValue in attributeValues)
            {
                var attribute = storedClass.Attributes.FirstOrDefault(x => string.Equals(x.Name, attributeValue.Name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new AtriumException($"The attribute '{attributeValue.Name}' does not exist in '{storedClass.Namespace}:{storedClass.Name}'.");
                var value = attributeValue.Value?.Value;
                if (value != null && attribute.DataType == RemedyDataType.Diary)
                {
                    // The server appends a diary value as a new entry, with the time and the user.
                    var seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
                    value = (string)values.GetValueOrDefault(attribute.Name) + seconds + DiaryEntry.FieldSeparator + _user + DiaryEntry.FieldSeparator + value + DiaryEntry.EntrySeparator;
                }
                values[attribute.Name] = value == null ? null : JToken.FromObject(value is CurrencyValue ? value.ToString() : value);
            }
        }

        private static Instance ToInstance(StoredClass storedClass, Dictionary<string, JToken> values)
        {
            var instance = new Instance();
            foreach (var attribute in storedClass.Attributes)
            {
                if (values.TryGetValue(attribute.Name, out var token) && token != null && token.Type != JTokenType.Null)
                {
                    instance.Values[attribute.Name] = new RemedyValue(ToClrValue(attribute.DataType, token), attribute.DataType);
                }
            }
            return instance;
        }

        /// <summary>
        /// The value as the server hands it out: the CLR type of each data type.
        /// </summary>
        private static object ToClrValue(RemedyDataType dataType, JToken token)
        {
            switch (dataType)
            {
                case RemedyDataType.Integer:
                case RemedyDataType.Time:
                case RemedyDataType.Date:
                case RemedyDataType.TimeOfDay:
                    return token.ToObject<int>();
                case RemedyDataType.Real:
                    return token.ToObject<double>();
                case RemedyDataType.Enum:
                case RemedyDataType.Bitmask:
                    return token.ToObject<uint>();
                case RemedyDataType.Currency:
                    return CurrencyValue.Parse(token.ToString());
                default:
                    return token.ToString();
            }
        }

        private void Save()
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(_store, StoreSettings));
        }

        private class Store
        {
            public List<StoredUser> Users { get; set; } = new List<StoredUser>();
            public List<string> Datasets { get; set; } = new List<string>();
            public List<StoredClass> Classes { get; set; } = new List<StoredClass>();
        }

        private class StoredUser
        {
            public string Name { get; set; }
            public string Password { get; set; }
        }

        private class StoredClass
        {
            public string Namespace { get; set; }
            public string Name { get; set; }
            public List<AttributeInfo> Attributes { get; set; } = new List<AttributeInfo>();
            public List<Dictionary<string, JToken>> Instances { get; set; } = new List<Dictionary<string, JToken>>();
        }
    }
}
