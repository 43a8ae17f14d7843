namespace torneTec.SystemDesk.ComponentFoundation
{
    using System;
    using torneTec.SystemDesk.ComponentFoundation.Exceptions;

    /// <summary>
    /// The calls ApplicationStateManager makes on each component, in lifecycle order.
    /// </summary>
    public interface IComponentAdmin
    {
        /// <summary>
        /// Connect provided Ports (only once!)
        /// </summary>
        void ConnectProvided();

        /// <summary>
        /// Connect all required Ports. Since provided Ports were already connected here.
        /// </summary>
        void ConnectRequired();

        /// <summary>
        /// Initialize all parts and their containing ports (only once!)
        /// </summary>
        void InitializeComponents();

        /// <summary>
        /// Prepares the components to final start.
        /// </summary>
        void PrepareToStart();

        /// <summary>
        /// Final start up method for SD-Component.
        /// </summary>
        void StartupCompleted();

        /// <summary>
        /// Callback to be called when the application gets the run command of SystemDesk
        /// </summary>
        void OnRunning();

        /// <summary>
        /// Execute the shutdown request. This should contain
        /// 1) Test if the application can be shut down
        /// If this method returns TRUE the application
        /// is allowed to be shut down. Returns FALSE othwise.
        /// (e.g. not currently active calibration session)
        /// </summary>
        /// <returns>TRUE the application can be shut down. FALSE otherwise</returns>
        bool ShutDownRequest();

        /// <summary>
        /// Start a shut down of the component. Resources have to be freed!
        /// </summary>
        void StartShutDown();

        /// <summary>
        /// Deactivate all ports.
        /// </summary>
        void DisconnectComponents();

    }

    /// <summary>
    /// Project callbacks: each Allow method is a veto asked before the matching notification.
    /// </summary>
    public interface IProjectAdmin
    {
        bool ProjectAllowOpening();
        void ProjectOpening();
        void ProjectOpened();

        bool ProjectAllowSaving();
        void ProjectSaving();
        void ProjectSaved();

        bool ProjectAllowClosing();
        void ProjectClosing();
        void ProjectClosed();

        void ProjectAutosaving();
        void ProjectAutosaved();
    }

    /// <summary>
    /// Every component handles both lifecycles; each public hook forwards to a protected Internal
    /// or Impl method that subclasses override.
    /// </summary>
    public abstract class ComponentBase : IComponentAdmin, IProjectAdmin
    {
        #region ComponentStructure

        /// <summary>
        /// All components share this one port, and its registry is static.
        /// </summary>
        protected static MultiPort DefaultPort { get { return MultiPort.DefaultPort; } }

        /// <summary>
        /// Implemented by each component.
        /// Called by base class to connect multiports on the provided side (port of provider).
        ///  Implementation must access throug property MultiPort.DefaultPort!:
        ///  MultiPort.DefaultPort.AddService(typeof(INameOfInterfaceImplemented), Part.GetInterfaces<INameOfInterfaceImplemented>);
        ///   e.g. MultiPort.DefaultPort.AddService(typeof(IRunnableAdmin), part.GetInterfaces<IRunnableAdmin>);
        /// </summary>
        protected abstract void ConnectProvidedInternal();

        /// <summary>
        /// Implemented by each component.
        /// Called by base class to connect multiports on the required side (port of the user).
        /// </summary>
        protected abstract void ConnectRequiredInternal();

        /// <summary>
        /// Implemented by each component.
        /// Called by base class from its constructure to create recource allocated objects e.g. through dependency injection.
        /// Usage is as follows:
        /// myPart = CreateIncludedComponentPart<MyPartClass, IInterfaceMyPartProvides, IInterfaceMyPartProvides2>
        /// This method should only create(!) the parts! connecting the ports will be done in the ConnectProvided and ConnectRequired methods!
        /// </summary>
        protected abstract void CreateParts();

        /// <summary>
        /// Implemented by each component.
        /// Called by base class to create the MultiPorts of this component and assign the MultiPorts to the component parts.
        /// The To assign the MultiPorts to the component parts the method CreateMultiPort can be used.
        /// </summary>
        protected abstract void CreateMultiPorts();

        /// <summary>
        /// Returns null when no part registered T, so callers must check before use.
        /// </summary>
        internal T GetService<T>()
        {
            return DefaultPort.GetService<T>();
        }

        /// <summary>
        /// Virtual calls from the constructor: subclass overrides of CreateParts and
        /// CreateMultiPorts run before the subclass constructor body and before its field
        /// initializers have any effect beyond defaults.
        /// </summary>
        public ComponentBase()
        {
            this.CreateParts();
            this.CreateMultiPorts();
        }

        /// <summary>
        /// creates and assigns multiport for given port name with interface type of partInterfaceType
        /// </summary>
        /// <param name="portName">name of the port</param>
        /// <param name="componentName">component containing port</param>
        /// <param name="interfaceType">interface type of the port</param>
        /// <returns></returns>
        protected MultiPort CreateMultiPort(string portName, string componentName, string interfaceType)
        {
            return new MultiPort(portName, componentName, interfaceType);
        }

        /// <summary>
        /// creates and assigns multiport for given port name with interface type of partInterfaceType. Version for non-generic port classes (e.g. EcuV-Port)
        /// </summary>
        /// <param name="portName">name of the port</param>
        /// <param name="partInterfaceType">interface type of the port</param>
        /// <returns></returns>
        protected MultiPort CreateMultiPort(string portName, string componentName, Type partInterfaceType)
        {
            return new MultiPort(portName, componentName, partInterfaceType);
        }

        /// <summary>
        /// Creates a component port of a specific type.This creates the part and
        /// Adds the port for config implementation automatically to the parts interface.
        /// E.g. the part hould impelment IReleasable and at the same time the port interface
        /// should be filled (see call to SetConfiguration in Start method of component)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected T CreateIncludedComponentPart<T, TInterface0>()
            where T : class, TInterface0, new()
        {
            // Registers the part as TInterface0 in the shared registry; a second, different part
            // for the same interface throws ApplicationException.
            T returnPart = CreateIncludedComponentPart<T>();
            MultiPort.DefaultPort.AddService(typeof(TInterface0), returnPart);
            return returnPart;
        }

        /// <summary>
        /// Does the same as CreateIncludedComponentPart<T>, but also fills per reflection the port list of
        /// TInterface1 automatically.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TInterface0"></typeparam>
        /// <typeparam name="TInterface1"></typeparam>
        /// <returns></returns>
        protected T CreateIncludedComponentPart<T, TInterface0, TInterface1>()
            where T : class, TInterface0, TInterface1, new()
        {
            // Each overload registers one more interface on top of the smaller overload, so every
            // listed interface maps to the same part.
            T returnPart = CreateIncludedComponentPart<T, TInterface0>();
            MultiPort.DefaultPort.AddService(typeof(TInterface1), returnPart);
            return returnPart;
        }

        protected T CreateIncludedComponentPart<T, TInterface0, TInterface1, TInterface2>()
            where T : class, TInterface0, TInterface1, TInterface2, new()
        {
            T returnPart = CreateIncludedComponentPart<T, TInterface0, TInterface1>();
            MultiPort.DefaultPort.AddService(typeof(TInterface2), returnPart);
            return returnPart;
        }

        protected T CreateIncludedComponentPart<T>() where T : class, new()
        {
            T returnPart = default(T);
            try
            {
                returnPart = new T();
                // Parts deriving from ComponentPartBase receive the owning component here; other
                // parts are created without it.
                IComponentPartBase basePart = returnPart as IComponentPartBase;
                if (basePart != null)
                {
                    basePart.SetComponent(this);
                }
            }
            catch (Exception e)
            {
                // A part constructor's exception comes wrapped from reflection; one from
                // SetComponent comes unwrapped and is the cause itself.
                Exception cause = e.InnerException ?? e;
                throw new CreateIncludedComponentPartException("CreateIncludedComponentPart of " + this.GetType().Name + '\n' + "Could not create part: " + cause.TargetSite.ReflectedType.ToString() + '\n' +
                    "Exception message: " + cause.Message, cause);
            }
            return returnPart;
        }

        #endregion

        #region IApplicationStateMachine

        public virtual void InitializeComponents()
        {
            this.InitializeComponentsImpl();
        }

        public virtual void ConnectProvided()
        {
            this.ConnectProvidedInternal();
        }

        public virtual void ConnectRequired()
        {
            this.ConnectRequiredInternal();
        }

        public virtual void PrepareToStart()
        {
            this.PrepareToStartImpl();
        }

        public virtual void StartupCompleted()
        {
            this.StartupCompletedImpl();
        }

        public virtual void OnRunning()
        {
            this.OnRunningImpl();
        }

        public virtual bool ShutDownRequest()
        {
            return this.ShutDownRequestImpl();
        }

        public virtual void StartShutDown()
        {
            this.StartShutDownImpl();
        }

        public virtual void DisconnectComponents()
        {
            // Clears the static service registry for every component, not only for this one.
            MultiPort.Disconnect();
        }

        public virtual bool ProjectAllowOpening()
        {
            return this.ProjectAllowOpeningInternal();
        }

        public virtual void ProjectOpening()
        {
            this.ProjectOpeningInternal();
        }

        public virtual void ProjectOpened()
        {
            this.ProjectOpenedInternal();
        }

        public virtual bool ProjectAllowSaving()
        {
            return this.ProjectAllowSavingInternal();
        }

        public virtual void ProjectSaving()
        {
            this.ProjectSavingInternal();
        }

        public virtual void ProjectSaved()
        {
            this.ProjectSavedInternal();
        }

        public virtual bool ProjectAllowClosing()
        {
            return this.ProjectAllowClosingInternal();
        }

        public virtual void ProjectClosing()
        {
            this.ProjectClosingInternal();
        }

        public virtual void ProjectClosed()
        {
            this.ProjectClosedInternal();
        }

        public virtual void ProjectAutosaving()
        {
            this.ProjectAutosavingInternal();
        }

        public virtual void ProjectAutosaved()
        {
            this.ProjectAutosavedInternal();
        }

        #endregion IApplicationStateMachine

        #region IApplicationLogic

        /// <summary>
        /// Virtual implementation of component initialization.
        /// This method is called first after the parts and multiports are created.
        /// </summary>
        protected virtual void InitializeComponentsImpl()
        {
            return;
        }

        /// <summary>
        /// Preparation to start the component.
        /// </summary>
        protected virtual void PrepareToStartImpl()
        {
            return;
        }

        /// <summary>
        /// SD has update its components and has completed startup.
        /// </summary>
        protected virtual void StartupCompletedImpl()
        {
            return;
        }

        /// <summary>
        /// Called by base class after the run command of SystemDesk was send.
        /// </summary>
        protected virtual void OnRunningImpl()
        {
            return;
        }

        /// <summary>
        /// Execute the shutdown request. This should contain
        /// 1) Test if the application can be shut down
        /// If this method returns TRUE the application
        /// is allowed to be shut down. Returns FALSE otherwise.
        /// (e.g. not currently active calibration session)
        /// </summary>
        /// <returns>TRUE the application can be shut down. FALSE otherwise</returns>
        protected virtual bool ShutDownRequestImpl()
        {
            // Default lets shutdown proceed; override to veto.
            return true;
        }

        /// <summary>
        /// Start a shut down of the component. Resources have to be freed!
        /// </summary>
        protected virtual void StartShutDownImpl()
        {
            return;
        }

        protected virtual bool ProjectAllowClosingInternal()
        {
            // The Allow defaults return true, so a component that overrides nothing never vetoes.
            return true;
        }

        protected virtual void ProjectClosedInternal()
        {
            return;
        }

        protected virtual void ProjectClosingInternal()
        {
            return;
        }

        protected virtual bool ProjectAllowSavingInternal()
        {
            return true;
        }

        protected virtual void ProjectSavedInternal()
        {
            return;
        }

        protected virtual void ProjectSavingInternal()
        {
            return;
        }

        protected virtual bool ProjectAllowOpeningInternal()
        {
            return true;
        }

        protected virtual void ProjectOpenedInternal()
        {
            return;
        }

        protected virtual void ProjectOpeningInternal()
        {
            return;
        }

        protected virtual void ProjectAutosavingInternal()
        {
            return;
        }

        protected virtual void ProjectAutosavedInternal()
        {
            return;
        }


        #endregion IApplicationLogic
    }
}
