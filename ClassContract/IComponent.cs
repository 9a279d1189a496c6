/*
 * Defines the contract components implement and the event data raised after their work.
 * ComponentDataEventArgs carries one arbitrary object, and its ToString gives that object's text,
 * falling back to the type name when Data is null.
 */
using System;
using System.Collections.Generic;

namespace ClassContract
{
    public class ComponentDataEventArgs : EventArgs
    {
        private object _data;
        
        public ComponentDataEventArgs()
            : base()
        {
        }

        public ComponentDataEventArgs(object data)
            : base()
        {
            Data = data;
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public override string ToString()
        {
            if (Data != null) return Data.ToString();
            return base.ToString();
        }
    }

    public interface IComponent
    {
        string Name { get; set; }
        
        string Downstreams { get; set; }

        IList<IComponent> DownstreamComponents { get; set; }

        bool Start();

        bool Stop();
        
        /// <summary>
        /// obj defaults to null, so callers may call it with no argument.
        /// </summary>
        bool DoBusiness(object obj = null);

        event EventHandler<ComponentDataEventArgs> AfterBusiness;
    }
}
