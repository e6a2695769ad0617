// Stand-in for WMI (System.Management), which does not answer under Mono; compiled into BeldaVo
// on builds that are not on Windows. The machine is read from Wmi.xml in the program's folder:
// each element is an instance of the WMI class that it is named after, and its attributes are
// that instance's properties. A query returns the instances of the class named after FROM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    internal class ManagementScope
    {
        public ManagementScope(string path)
        {
        }
    }

    internal class ManagementObject
    {
        private readonly XElement instance;

        internal ManagementObject(XElement instance)
        {
            this.instance = instance;
        }

        public object this[string propertyName]
        {
            get { return (string)instance.Attribute(propertyName); }
        }
    }

    internal class ManagementObjectCollection : List<ManagementObject>
    {
    }

    internal class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(query)
        {
        }

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectCollection Get()
        {
            string className = Regex.Match(query.QueryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            ManagementObjectCollection instances = new ManagementObjectCollection();
            instances.AddRange(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wmi.xml")).Root
                .Elements().Where(e => string.Equals(e.Name.LocalName, className, StringComparison.OrdinalIgnoreCase))
                .Select(e => new ManagementObject(e)));
            return instances;
        }

        public void Dispose()
        {
        }
    }
}
