/*
 * Base component that stores a name, an upgradable flag, a downstream list and a downstream
 * string, with Start and Stop that simply report success. DoBusiness writes the component name and
 * the given object to the console, then raises AfterBusiness with that object wrapped in
 * ComponentDataEventArgs, so subscribers run synchronously before DoBusiness returns true.
 */
using System;
using System.Collections.Generic;

namespace ClassContract
{
    public class Component : IComponent
    {
        private IList<IComponent> _downstreamComponents;
        private bool _isUpgradable;
        private string _name;
        /// <summary>
        /// Kept next to DownstreamComponents, but nothing in this class derives the list from this
        /// string or the other way round.
        /// </summary>
        private string _downstreams;

        public IList<IComponent> DownstreamComponents
        {
            get { return _downstreamComponents; }
            set { _downstreamComponents = value; }
        }

        public bool IsUpgradable
        {
            get { return _isUpgradable; }
            set { _isUpgradable = value; }
        }

        public string Name 
        { 
            get { return _name; }
            set { _name = value; }
        }

        public string Downstreams
        {
            get { return _downstreams; }
            set { _downstreams = value; }
        }
        
        #region Base
        public virtual bool Start()
        {
            return true;
        }

        public virtual bool Stop()
        {
            return true;
        }

        public virtual bool DoBusiness(object obj = null)
        {
            System.Console.WriteLine("[{0}] DoBusiness, obj={1}", this.Name, obj);
            OnAfterBusiness(obj);
            return true;
        }

        protected virtual void OnAfterBusiness(object obj)
        {
            // With no subscriber the event is null, and invoking it would throw, so raising is
            // skipped.
            if (AfterBusiness != null)
            {
                AfterBusiness(this, new ComponentDataEventArgs(obj));
            }
        }

        public virtual event EventHandler<ComponentDataEventArgs> AfterBusiness;
        #endregion
    }
}
