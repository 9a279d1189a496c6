using System;
using ClassContract;

namespace DemoServiceProgram
{
    /// <summary>
    /// The component updated event agrument.
    /// </summary>
    public class ComponentUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Component configuration.
        /// </summary>
        private ComponentConfigurationElement _componentConfig;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentUpdatedEventArgs() { }

        /// <summary>
        /// Constructor with component config.
        /// </summary>
        /// <param name="config"></param>
        public ComponentUpdatedEventArgs(ComponentConfigurationElement config)
        {
            // Passes through the property setter, which only stores the value.
            ComponentConfiguration = config;
        }

        /// <summary>
        /// Property of ComponentConfiguration.
        /// </summary>
        public ComponentConfigurationElement ComponentConfiguration
        {
            get
            {
                return _componentConfig;
            }
            set
            {
                _componentConfig = value;
            }
        }

    }
}
