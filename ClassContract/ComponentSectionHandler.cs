/*
 * Reads the componentSection section from the application configuration and exposes its components
 * collection. GetConfigurationSection returns null when the section is missing or is not this
 * type, because of the as cast.
 */
using System.Configuration;

namespace ClassContract
{
    public class ComponentSectionHandler : ConfigurationSection
    {
        public static ComponentSectionHandler GetConfigurationSection()
        {
            return ConfigurationManager.GetSection("componentSection") as ComponentSectionHandler;
        }

        [ConfigurationProperty("components")]
        public ComponentConfigurationElementCollection Components
        {
            get { return (ComponentConfigurationElementCollection)base["components"]; }
        }
    }
}
