/*
 * Builds business components from the configuration section, links each to the components named in
 * its comma-separated Downstreams string, and passes data raised by a component's AfterBusiness
 * event on to each downstream's DoBusiness. Init must run first, since it fills the list that
 * every other method reads. Each component gets its own ComponentManager, and an Updated event
 * from it swaps a freshly loaded instance into the list and into its upstreams' downstream lists.
 * Init and both event handlers lock on the Mediator, so a swap and a data hand-off never overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ClassContract;
namespace DemoServiceProgram
{
    /// <summary>
    /// The protected constructor leaves GetInstance, or a subclass, as the way to get an instance.
    /// </summary>
    public class Mediator
    {
        /// <summary>
        /// Componnet List to hold all business components.
        /// </summary>
        List<IComponent> componentList;
        /// <summary>
        /// Splits Downstreams with empty entries dropped, so "B,,C" yields B and C.
        /// </summary>
        private readonly char[] ClassSeparator = new char[] { ',' };
        protected Mediator() { }
        private static Mediator _mediator = null;
        /// <summary>
        /// Guards only instance creation; the instance methods lock on the Mediator itself.
        /// </summary>
        private static object _singlton = new object();
        /// <summary>
        /// Get the singlton instance of Mediator
        /// </summary>
        /// <returns></returns>
        public static Mediator GetInstance()
        {
            // The outer test skips the lock once the instance exists; the inner test stops two
            // threads that both saw null from each creating one.
            if (_mediator == null)
                lock (_singlton)
                    if (_mediator == null)
                        _mediator = new Mediator();
            return _mediator;
        }/// <summary>
        /// Get the component list.
        /// </summary>
        public List<IComponent> ComponentList
        {
            get
            {
                return componentList;
            }
            set
            {
                componentList = value;
            }
        }
        /// <summary>
        /// Init the business component
        /// </summary>
        public void Init()
        {
            // An Updated event raised once monitoring is on waits here until the list is fully
            // wired and started.
            lock (this)
            {
                ComponentList = new List<IComponent>();
                ComponentSectionHandler configSection = ComponentSectionHandler.GetConfigurationSection();
                IComponent component;
                Console.WriteLine("------ Create components ------");
                ComponentManager manager;
                // Creation runs for every entry before any linking, because a component may name a
                // downstream listed later in the configuration.
                foreach (ComponentConfigurationElement component_config in configSection.Components)
                {
                    // ComponentConfiguration must be set before EnableMonitor, since that setter
                    // builds the watcher and EnableMonitor throws without one.
                    manager = new ComponentManager();
                    manager.ComponentConfiguration = component_config;
                    manager.Updated += new EventHandler<ComponentUpdatedEventArgs>(ComponentManager_Updated);
                    // CreateInstance records the hash of the loaded bytes, so a later change event
                    // with identical contents is ignored.
                    component = manager.CreateInstance();
                    if (component != null)
                    {
                        component.Name = component_config.Name;
                        component.Downstreams = component_config.Downstreams;
                        // Only components that loaded are watched and listed; a failed entry is
                        // logged and dropped.
                        manager.EnableMonitor = component_config.IsUpgradable;
                        ComponentList.Add(component);
                        Console.WriteLine("\tCreated component: {0}", component.Name);
                    }
                    else
                    {
                        Console.WriteLine("\tError to create component: {0}", component_config.Name);
                    }
                }
                // Only components with at least one resolved downstream get the forwarding
                // handler.
                Console.WriteLine("------ Register components events ------");
                List<IComponent> downstreams;
                foreach (IComponent com in ComponentList)
                {
                    downstreams = GetDownsteamComponents(com);
                    if (downstreams != null && downstreams.Count > 0)
                    {
                        com.DownstreamComponents = downstreams;
                        com.AfterBusiness += new EventHandler<ComponentDataEventArgs>(Component_AfterBusiness);
                        Console.WriteLine("\tRegistered component: {0} downstreams:{1}", com.Name, com.Downstreams);
                    }
                }

                Console.WriteLine("------ Start components ------");
                // Starting after all linking means a component's first output already finds its
                // downstreams.
                ComponentList.ForEach(p =>
                {
                    p.Start();
                    Console.WriteLine("\tStarted: {0}", p.Name);
                });
            }
        }
        /// <summary>
        /// Forwards the data to each downstream in list order, on the raising thread, while holding
        /// the lock.
        /// </summary>
        void Component_AfterBusiness(object sender, ComponentDataEventArgs e)
        {
            lock (this)
            {
                IComponent component = sender as IComponent;


                if (component.DownstreamComponents != null)
                    foreach (IComponent nextBiz in component.DownstreamComponents)
                        nextBiz.DoBusiness(e.Data);
            }
        }
        /// <summary>
        /// Called when Watcher changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ComponentManager_Updated(object sender, ComponentUpdatedEventArgs e)
        {
            lock (this)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine("------ Update component ------");
                message.AppendLine("\tcomponent name: " + e.ComponentConfiguration.Name);
                ComponentManager manager = sender as ComponentManager;
                // Reuses the bytes the watcher just read rather than reading the file again.
                IComponent newComponent = manager.CreateInstance();
                if (newComponent == null)
                {
                    Console.WriteLine("\tError when re-create component {0}", e.ComponentConfiguration.Name);
                    return;//error when create instance
                }
                newComponent.Name = e.ComponentConfiguration.Name;
                newComponent.Downstreams = e.ComponentConfiguration.Downstreams;
                // Resolved against the current list, which still holds the old instance; a
                // component naming itself gets that old instance here, removed below.
                newComponent.DownstreamComponents = GetDownsteamComponents(newComponent);
                message.AppendLine("\tre-created component");
                IComponent oldComponent = GetComponentByName(e.ComponentConfiguration.Name);
                // With no listed component of that name, the update ends here and the new instance
                // is neither listed nor started.
                if (null == oldComponent) return;
                newComponent.DownstreamComponents.Remove(oldComponent);

                //stop the old one
                oldComponent.Stop();
                // A new delegate removes the old subscription because delegates compare equal by
                // target and method.
                oldComponent.AfterBusiness -= new EventHandler<ComponentDataEventArgs>(Component_AfterBusiness);
                //find upstreams
                List<IComponent> upstreams = GetUpstreamComponents(oldComponent);
                //remove old reference
                upstreams.ForEach(p => p.DownstreamComponents.Remove(oldComponent));
                //remove old one from list, and add new one into list.
                ComponentList.Remove(oldComponent); ComponentList.Add(newComponent);
                // The new instance is appended, so it runs last among each upstream's downstreams.
                upstreams.ForEach(p => p.DownstreamComponents.Add(newComponent));

                // Subscribed even with no downstreams; forwarding then does nothing.
                newComponent.AfterBusiness += new EventHandler<ComponentDataEventArgs>(Component_AfterBusiness);
                message.AppendLine("\treplaced with new component");
                //start new one
                newComponent.Start();
                message.AppendLine("\tre-start component");
                message.AppendLine("------ Component updated!------");
                Console.WriteLine(message.ToString());
            }
        }
        /// <summary>
        /// Get compnent by name from list.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private IComponent GetComponentByName(string name)
        {
            foreach (IComponent comp in ComponentList)
            {
                // Case-insensitive, and the first match wins.
                if (string.Compare(comp.Name, name, true) == 0)
                {
                    return comp;
                }
            }
            Console.WriteLine("Cannot find component by name: {0}", name);
            return null;
        }
        /// <summary>
        /// Get upstream comonent from component list.
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        private List<IComponent> GetUpstreamComponents(IComponent comp)
        {
            List<IComponent> result = new List<IComponent>();
            // Collects every listed component whose Downstreams string names comp; "B,B" adds the
            // same upstream twice.
            foreach (IComponent component in ComponentList)
            {
                if (string.IsNullOrEmpty(component.Downstreams)) continue;
                string[] nexts = component.Downstreams.Split(ClassSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string next in nexts)
                {
                    if (string.Compare(comp.Name, next, true) == 0)
                    {
                        result.Add(component);
                    }
                }
            }
            // Drops comp when it names itself, so the swap does not edit the stopped instance's
            // own downstream list.
            if (result.Contains(comp))
            {
                result.Remove(comp);
                Console.WriteLine("\tRemoved self [{0}] from downstreams, self cannot be upstream or downstream", comp.Name);
            }
            return result;
        }

        /// <summary>
        /// Get next phase of current component.
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        private List<IComponent> GetDownsteamComponents(IComponent comp)
        {
            List<IComponent> result = new List<IComponent>();
            // Returns an empty list rather than null, so callers can use Count and Remove
            // directly.
            if (string.IsNullOrEmpty(comp.Downstreams)) return result;
            string[] nexts = comp.Downstreams.Split(ClassSeparator, StringSplitOptions.RemoveEmptyEntries);
            IComponent next;
            foreach (string nextBiz in nexts)
            {
                // Names that match nothing are logged and skipped; "B,b" adds B twice.
                next = componentList.Find(p => string.Compare(p.Name, nextBiz, true) == 0);
                if (next != null)
                {
                    result.Add(next);
                }
                else
                {
                    Console.WriteLine("\tCannot find next business class: {0}", nextBiz);
                }
            }
            // Compares references, so only the very instance passed in is removed.
            if (result.Contains(comp))
            {
                result.Remove(comp);
                Console.WriteLine("\tRemoved self [{0}] from downstreams, self cannot be upstream or downstream", comp.Name);
            }
            return result;
        }
    }
}
