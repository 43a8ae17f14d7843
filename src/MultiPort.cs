namespace torneTec.SystemDesk.ComponentFoundation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The name, component and interface fields are per instance, but the services are held in one
    /// static dictionary shared by every port.
    /// </summary>
    public class MultiPort : IServiceProvider
    {
        /// <summary>
        /// Name of the Multiport
        /// </summary>
        private string name;

        /// <summary>
        /// Component to which the multi port is connected to.
        /// </summary>
        private string componentName;

        /// <summary>
        /// The type of the interface implemented by the part.
        /// E.g. if the part implements IRunnable the type should be IRunnable.
        /// </summary>
        private string interfaceType;

        private Type partInterfaceType = null;

        #region Default Port

        /// <summary>
        /// Default port used by MultiPorts
        /// </summary>
        private static MultiPort defaultPort = null;

        /// <summary>
        /// Retrieve the default port.
        /// </summary>
        internal static MultiPort DefaultPort
        {
            get
            {
                if (defaultPort == null)
                {
                    // The same values as the parameterless constructor; no locking, so the first
                    // access from two threads can create two instances.
                    defaultPort = new MultiPort("DefaultPort", "Any", "Some");
                }
                return defaultPort;
            }
        }
        #endregion

        /// <summary>
        /// Returns the interface type for the port. For interface implementation see 
        /// details AddService
        /// E.g. based on this type the component can implement the connect logic.
        /// </summary>
        public string InterfaceType { get { return interfaceType; } }

        /// <summary>
        /// The component to which the port is attached.
        /// </summary>
        public string ComponentName { get { return componentName; } set { componentName = value; } }

        public MultiPort()
            : this("DefaultPort", "Any", "Some")
        {
        }

        /// <summary>
        /// Create Multiport with componentName and interface type as string
        /// </summary>
        /// <param name="componentName">The component to which the port is attached.</param>
        /// <param name="interfaceType">The type of the interface implemented by the part.</param>
        public MultiPort(string portName, string componentName, string interfaceType)
        {
            this.name = portName;
            this.componentName = componentName;
            this.interfaceType = interfaceType;

        }

        /// <summary>
        /// Create Multiport with componentName and interface type direct from type
        /// </summary>
        /// <param name="componentName">The component to which the port is attached.</param>
        /// <param name="partInterfaceType">The type of the interface implemented by the part.</param>
        public MultiPort(string portName, string componentName, Type partInterfaceType)
        {
            this.name = portName;
            this.componentName = componentName;
            // Keeps only the short type name, so two interfaces with the same name in different
            // namespaces give equal InterfaceType strings.
            this.interfaceType = partInterfaceType.Name;
            this.partInterfaceType = partInterfaceType;
        }

        /// <summary>
        /// The name of the Multiport.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Connects the current multiport with another. A multiport can be seen as a pipe through which information is passed.
        /// </summary>
        /// <param name="multiPort"> The multiport to which the current multiport has to be connected.</param>
        public void Connect(MultiPort multiPort)
        {
            // Connect does nothing; ports communicate only through the shared service registry.
            return;
        }

        public void AddMultiPort(MultiPort multiPort)
        {
            return;
        }

        /// <summary>
        /// Add the service from the part implementing a special interface to this multiport (which is provided by the SD object)
        /// e.g. on initialization the PartRunnable with interface IRunnable is given to the DefaultPort object (which should be used in>
        /// SD): DefaultPort.AddService(typeof(IRunnable), part);
        /// </summary>
        /// <param name="part">the part implementing the service interface</param>
        /// <param name="serviceType">the service interface</param>
        public void AddService(Type serviceType, object part)
        {
            // If not insert a part into the service container, otherwise throw an assertion.
            if (!serviceContainer.ContainsKey(serviceType))
            {
                serviceContainer.Add(serviceType, part);
            }
            else if (serviceContainer[serviceType] != part)
            {
                throw new ApplicationException("Service already exists");
            }
        }

        /// <summary>
        /// Disconnect all multiports from the ServiceContainer.
        /// </summary>
        internal static void Disconnect()
        {
            // Empties the registry for all ports.
            serviceContainer.Clear();
        }


        /// <summary>
        /// Used for null ports
        /// </summary>
        public void Disable()
        {
        }

        /// <summary>
        /// Returns the default port regardless of the given service type.
        /// </summary>
        /// <param name="serviceType">The service interface the part provides.</param>
        /// <returns>the default port</returns>
        [Obsolete]
        public MultiPort GetService(string serviceType)
        {
            return DefaultPort;
        }

        /// <summary>
        /// Get Interface Service object by service type
        /// e.g. part associated with IRunnable: 
        /// IRunnableAdmin runnable = defaultPort.GetService(typeof(IRunnableAdmin))
        /// as IRunnableAdmin;
        /// </summary>
        /// <param name="serviceType">The service interface the part provides.</param>
        /// <returns>part</returns>
        public T GetService<T>()
        {
            // Casts null to T when nothing is registered; for a value type T that cast throws.
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// Get Interface Service object by service type
        /// e.g. part associated with IRunnable: 
        /// IRunnableAdmin runnable = defaultPort.GetService(typeof(IRunnableAdmin))
        /// as IRunnableAdmin;
        /// </summary>
        /// <param name="serviceType">The service interface the part provides.</param>
        /// <returns>part</returns>
        public object GetService(Type serviceType)
        {
            object part = null;

            // Keyed by exact type; a part registered under an interface is not found through a
            // base or derived interface.
            if (serviceContainer.TryGetValue(serviceType, out part))
            {
                return part;
            }
            return null;
        }

        /// <summary>
        /// Static, so it outlives components and is shared across all ports and components.
        /// </summary>
        private static Dictionary<Type, Object> serviceContainer = new Dictionary<Type, object>();
    }

    public class MultiPort<TInterface0> : MultiPort
    {
        private TInterface0 interface0 = default(TInterface0);
        protected TInterface0 Interface0
        {
            get
            {
                // A null result is not cached, so the lookup repeats until a service is
                // registered.
                if (interface0 == null)
                {
                    interface0 = GetService<TInterface0>();
                }
                return interface0;
            }
        }
    }

    public class MultiPort<TInterface0, TInterface1> : MultiPort<TInterface0>
    {
        private TInterface1 interface1 = default(TInterface1);
        protected TInterface1 Interface1
        {
            get
            {
                if (interface1 == null)
                {
                    interface1 = GetService<TInterface1>();
                }
                return interface1;
            }
        }
    }

    public class MultiPort<TInterface0, TInterface1, TInterface2> : MultiPort<TInterface0, TInterface1>
    {
        private TInterface2 interface2 = default(TInterface2);
        protected TInterface2 Interface2
        {
            get
            {
                if (interface2 == null)
                {
                    interface2 = GetService<TInterface2>();
                }
                return interface2;
            }
        }
    }
}
