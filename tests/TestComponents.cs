/*
 * Test components that log each lifecycle callback into one static list and answer vetoable
 * requests from a static veto set, so a test can set vetoes, issue a request and compare the log.
 * Provider registers one RunnerPart under three interfaces; Consumer reaches it through typed and
 * named ports. Two further components fail on purpose while creating parts: one registers two
 * instances under one interface, the other's part constructor throws.
 */
namespace ComponentFoundation.Tests
{
    using System;
    using System.Collections.Generic;
    using torneTec.SystemDesk.ComponentFoundation;

    /// <summary>
    /// Empty interfaces used only as keys under which parts are registered and looked up.
    /// </summary>
    public interface IServiceB { }
    public interface IServiceC { }
    public interface IConflicting { }

    /// <summary>
    /// Records every lifecycle call in Log and refuses the requests named in Vetoes.
    /// </summary>
    public abstract class RecordingComponent : ComponentBase
    {
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Holds names such as Opening or ShutDown; the matching Allow or Request override returns
        /// false while its name is present.
        /// </summary>
        public static readonly HashSet<string> Vetoes = new HashSet<string>();

        /// <summary>
        /// Prefixes the runtime type name, so entries read Provider.X or Consumer.X.
        /// </summary>
        protected void Record(string call) { Log.Add(GetType().Name + "." + call); }

        protected override void CreateMultiPorts() { Record("CreateMultiPorts"); }
        protected override void ConnectProvidedInternal() { Record("ConnectProvided"); }
        protected override void ConnectRequiredInternal() { Record("ConnectRequired"); }
        protected override void InitializeComponentsImpl() { Record("InitializeComponents"); }
        protected override void PrepareToStartImpl() { Record("PrepareToStart"); }
        protected override void StartupCompletedImpl() { Record("StartupCompleted"); }
        protected override void OnRunningImpl() { Record("OnRunning"); }
        /// <summary>
        /// Not recorded, so an accepted or vetoed shutdown request leaves the log unchanged.
        /// </summary>
        protected override bool ShutDownRequestImpl() { return !Vetoes.Contains("ShutDown"); }
        protected override void StartShutDownImpl() { Record("StartShutDown"); }
        /// <summary>
        /// Records first and still calls the base, so the base implementation still runs.
        /// </summary>
        public override void DisconnectComponents() { Record("DisconnectComponents"); base.DisconnectComponents(); }
        /// <summary>
        /// The Allow checks record nothing, so a vetoed request logs nothing at all.
        /// </summary>
        protected override bool ProjectAllowOpeningInternal() { return !Vetoes.Contains("Opening"); }
        protected override void ProjectOpeningInternal() { Record("ProjectOpening"); }
        protected override void ProjectOpenedInternal() { Record("ProjectOpened"); }
        protected override bool ProjectAllowSavingInternal() { return !Vetoes.Contains("Saving"); }
        protected override void ProjectSavingInternal() { Record("ProjectSaving"); }
        protected override void ProjectSavedInternal() { Record("ProjectSaved"); }
        protected override bool ProjectAllowClosingInternal() { return !Vetoes.Contains("Closing"); }
        protected override void ProjectClosingInternal() { Record("ProjectClosing"); }
        protected override void ProjectClosedInternal() { Record("ProjectClosed"); }
        protected override void ProjectAutosavingInternal() { Record("ProjectAutosaving"); }
        protected override void ProjectAutosavedInternal() { Record("ProjectAutosaved"); }
    }

    /// <summary>
    /// Provides the runnable part under three interfaces.
    /// </summary>
    public class Provider : RecordingComponent
    {
        protected override void CreateParts()
        {
            Record("CreateParts");
            // One part instance is registered under all three interfaces, so lookups by any of
            // them return it.
            CreateIncludedComponentPart<RunnerPart, IRunnableAdmin, IServiceB, IServiceC>();
        }
    }

    public class RunnerPart : ComponentPartBase<Provider>, IRunnableAdmin, IServiceB, IServiceC
    {
        /// <summary>
        /// Exposes the inherited Component so a test can check the part was given its owner.
        /// </summary>
        public Provider Owner { get { return Component; } }
        /// <summary>
        /// Logs into the components' list so its order after OnRunning can be asserted.
        /// </summary>
        public void Run() { RecordingComponent.Log.Add("RunnerPart.Run"); }
        public void Run(IComponentAdmin systemDeskExecutionClass) { Run(); }
        public void Stop() { }
        public void StopByAutomation() { }
        public bool GetActualState() { return true; }
    }

    /// <summary>
    /// Reaches the provider's part through the registry and creates two named ports.
    /// </summary>
    public class Consumer : RecordingComponent
    {
        public ServicesPort Services;
        public MultiPort NamedPort;
        public MultiPort TypedPort;

        protected override void CreateParts() { Record("CreateParts"); }

        protected override void CreateMultiPorts()
        {
            // Keeps the base's CreateMultiPorts log entry.
            base.CreateMultiPorts();
            Services = new ServicesPort();
            NamedPort = CreateMultiPort("In", "Consumer", "IServiceB");
            // Passes the interface as a Type instead of a name string.
            TypedPort = CreateMultiPort("Out", "Consumer", typeof(IServiceC));
        }
    }

    public class ServicesPort : MultiPort<IRunnableAdmin, IServiceB, IServiceC>
    {
        /// <summary>
        /// Interface0 to Interface2 follow the order of the type arguments.
        /// </summary>
        public object[] All { get { return new object[] { Interface0, Interface1, Interface2 }; } }
    }

    public class ConflictPart : IConflicting { }

    /// <summary>
    /// Registers two different parts under one interface.
    /// </summary>
    public class ConflictingComponent : RecordingComponent
    {
        protected override void CreateParts()
        {
            CreateIncludedComponentPart<ConflictPart, IConflicting>();
            // A second call makes a new ConflictPart for an interface already taken, which the
            // base refuses.
            CreateIncludedComponentPart<ConflictPart, IConflicting>();
        }
    }

    public class ThrowingPart
    {
        public ThrowingPart() { throw new InvalidOperationException("part is broken"); }
    }

    public class ThrowingComponent : RecordingComponent
    {
        /// <summary>
        /// Only the part type is given; its constructor throws during this call.
        /// </summary>
        protected override void CreateParts() { CreateIncludedComponentPart<ThrowingPart>(); }
    }
}
