/*
 * Holds the component entries read from configuration, each written as a component child element;
 * the framework gets an empty element from CreateNewElement and fills it from the file.
 */
using System.Configuration;

namespace ClassContract
{
    [ConfigurationCollection(typeof(ComponentConfigurationElement), AddItemName = "component")]
    public class ComponentConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ComponentConfigurationElement();
        }

        /// <summary>
        /// Keys are the Name alone, which is what the string indexer looks up.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            ComponentConfigurationElement ele = (ComponentConfigurationElement)element;
            return ele.Name;
        }
        
        /// <summary>
        /// Hides the base indexers to return the typed element; the cast holds because
        /// CreateNewElement makes only this type.
        /// </summary>
        public new ComponentConfigurationElement this[int index]
        {
            get { return (ComponentConfigurationElement)base.BaseGet(index); }
        }

        public new ComponentConfigurationElement this[string name]
        {
            get { return (ComponentConfigurationElement)base.BaseGet(name); }
        }
    }
}
