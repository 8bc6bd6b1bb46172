// Stand-in for the .NET Framework's System.Management (WMI) off Windows, where Mono's own
// System.Management throws. Only the classes and members the product's code calls are here.
// A query is answered from instance data that a run provides (see WqlQuery), not from a
// WMI service.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    public class ManagementScope
    {
        public ManagementScope()
            : this(@"root\cimv2")
        {
        }

        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString)
            : base(queryString)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope _scope;
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string queryString)
            : this(new ManagementScope(), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
            : this(new ManagementScope(), query)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        /// <summary>Runs the WQL query over the instances the run provides for its class.</summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WqlQuery.Run(_scope.Path, _query.QueryString));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Unlike the real collection, this one is not IDisposable and holds a ready list, so Count is
    /// the list's size rather than an enumeration of the results.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    /// <summary>
    /// Only Name and Value exist here; the real PropertyData also reports the CIM type, whether the
    /// value is an array, its origin and its qualifiers.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly List<PropertyData> _properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            _properties = properties;
        }

        /// <summary>As WMI, a property the query did not select throws "Not found".</summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData found = _properties.Find(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    // This exception carries no ErrorCode, unlike the real ManagementException,
                    // whose ErrorCode for a missing property is NotFound.
                    throw new ManagementException("Not found");
                }
                return found;
            }
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(List<PropertyData> properties)
        {
            Properties = new PropertyDataCollection(properties);
        }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(List<PropertyData> properties)
            : base(properties)
        {
        }
    }
}
