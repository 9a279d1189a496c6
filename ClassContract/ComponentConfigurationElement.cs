/*
 * Maps one component entry in configuration to typed read-only properties, each read through the
 * base indexer by attribute name, so the string in each attribute and in its getter must match.
 * name, assemblyName and className are required, isUpgradable is optional with a default of true,
 * and downstreams is optional.
 */
using System.Configuration;

namespace ClassContract
{
    public class ComponentConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            // The element collection uses this value alone as each element's key.
            get { return (string)base["name"]; }
        }
        
        [ConfigurationProperty("assemblyName", IsKey = true, IsRequired = true)]
        public string AssemblyName
        {
            get { return (string)base["assemblyName"]; }
        }
        
        [ConfigurationProperty("className", IsKey = true, IsRequired = true)]
        public string ClassName
        {
            get { return (string)base["className"]; }
        }
        
        [ConfigurationProperty("isUpgradable", IsKey = true, IsRequired = false, DefaultValue = true)]
        public bool IsUpgradable
        {
            get { return (bool)base["isUpgradable"]; }
        }
        
        [ConfigurationProperty("downstreams", IsKey = true, IsRequired = false, DefaultValue = null)]
        public string Downstreams
        {
            get { return (string)base["downstreams"]; }
        }
    }
}
