namespace torneTec.SystemDesk.ComponentFoundation
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using Unity;
    using Microsoft.Practices.Unity.Configuration;

    /// <summary>
    /// This class is the main component class holding all components of the application. This class also instantiates all components.
    /// It can be compared to the function of the environment model. The ApplicationStatemanager operates on this component
    /// to control the applications states
    /// </summary>
    class MainComponent
    {
        /// <summary>
        /// the list of the components the component
        /// </summary>
        private IList<ComponentBase> components;

        public MainComponent()
        {
            // Create Components.
            CreateComponents();
        }

        private void CreateComponents()
        {
            //prepare Dependency injection container
            IUnityContainer dependencyContainer = new UnityContainer();
            // Reads the Unity section named SDComponents; if that section is missing, section is
            // null and Configure throws.
            UnityConfigurationSection section = (UnityConfigurationSection)ConfigurationManager.GetSection("SDComponents");
            section.Configure(dependencyContainer);
            // Resolves all named ComponentBase registrations; this constructs every component and
            // so runs their CreateParts.
            IEnumerable<ComponentBase> configuredComponents = dependencyContainer.ResolveAll<ComponentBase>();

            //This collection holds all components e.g. the ecu, workspace, calibration access etc..
            components = new List<ComponentBase>();

            // For all components in configured dll files,
            // do the component creation: Connect and initializeComponents
            HashSet<Type> includedComponentTypes = new HashSet<Type>();
            Type componentType;
            foreach (ComponentBase component in configuredComponents)
            {
                // Two registrations of the same component class are rejected.
                componentType = component.GetType();
                if (!includedComponentTypes.Contains(componentType))
                {
                    components.Add(component);
                    includedComponentTypes.Add(componentType);
                }
                else
                {
                    // Duplicates throw after the components are already constructed, so their
                    // parts are already in the shared registry.
                    throw new ApplicationException("Component allready exsists");
                }
            }
        }

        /// <summary>
        /// This method calls the given delegate for all components added to this class.
        /// </summary>
        /// <param name="command"> The delegate to be called for each component</param>
        internal void DoForAllComponents<TComponentType>(Action<TComponentType> command)
        {
            // Visits components in configuration order; components not of TComponentType are
            // skipped.
            foreach (object component in components)
            {
                if (component is TComponentType)
                {
                    command((TComponentType)component);
                }
            }
        }

        /// <summary>
        /// This method calls the given delegate for all components added to this class
        /// and stops at the first one returning false.
        /// </summary>
        /// <param name="command"> The delegate to be called for each component</param>
        internal bool DoAndForAllComponents<TComponentType>(Func<TComponentType, bool> command)
        {
            // Stops at the first false; with no matching components it returns true, so an empty
            // list never vetoes.
            foreach (object componentBase in components)
            {
                if (componentBase is TComponentType)
                {
                    if (!command((TComponentType)componentBase))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
