/*
 * Defines a runner component whose part is registered under IRunnableAdmin, a monitor that reaches
 * that part through a typed port, and a Main that drives the ApplicationStateManager singleton
 * through the application, project and simulator states in the order the manager accepts. Each
 * request's result is printed, and the Step callback prints progress for the multi-step
 * application transitions. Once the application is Running the manager calls Run on the runnable
 * part, so the monitor's save message reports it running, and during Stopped the monitor stops it
 * and reports False.
 */
namespace Example
{
    using System;
    using torneTec.SystemDesk.ComponentFoundation;

    /// <summary>
    /// Provides the runnable part that the manager runs when the application reaches Running.
    /// </summary>
    public class RunnerComponent : ComponentBase
    {
        protected override void CreateParts()
        {
            // Registers one RunnerPart under IRunnableAdmin, so a port or registry lookup for that
            // interface returns this same instance.
            CreateIncludedComponentPart<RunnerPart, IRunnableAdmin>();
        }

        protected override void CreateMultiPorts() { }
        protected override void ConnectProvidedInternal() { }
        protected override void ConnectRequiredInternal() { }
    }

    public class RunnerPart : ComponentPartBase<RunnerComponent>, IRunnableAdmin
    {
        /// <summary>
        /// Starts false; Run sets it, Stop clears it, and GetActualState reports it.
        /// </summary>
        bool running;

        public void Run()
        {
            running = true;
            Console.WriteLine("RunnerPart.Run called by " + Component.GetType().Name);
        }

        /// <summary>
        /// The execution-class argument is ignored; both overloads just set the flag.
        /// </summary>
        public void Run(IComponentAdmin systemDeskExecutionClass) { Run(); }
        public void Stop() { running = false; }
        public void StopByAutomation() { Stop(); }
        public bool GetActualState() { return running; }
    }

    /// <summary>
    /// Reaches the runner's service through the shared registry.
    /// </summary>
    public class RunnablePort : MultiPort<IRunnableAdmin>
    {
        /// <summary>
        /// Interface0 resolves to the service registered for the port's first type argument, here
        /// the RunnerPart.
        /// </summary>
        public IRunnableAdmin Runnable { get { return Interface0; } }
    }

    public class MonitorComponent : ComponentBase
    {
        /// <summary>
        /// Created in CreateMultiPorts, so it is set before the project and shutdown callbacks that
        /// read it.
        /// </summary>
        RunnablePort port;

        protected override void CreateParts() { }

        protected override void CreateMultiPorts()
        {
            port = new RunnablePort();
        }

        protected override void ConnectProvidedInternal() { }
        protected override void ConnectRequiredInternal() { }

        protected override void ProjectSavedInternal()
        {
            Console.WriteLine("Monitor: project saved, runnable running: " + port.Runnable.GetActualState());
        }

        protected override void StartShutDownImpl()
        {
            // Stop runs before the state is read, so the second line prints False.
            port.Runnable.Stop();
            Console.WriteLine("Monitor: runnable stopped, running: " + port.Runnable.GetActualState());
        }
    }

    public static class Program
    {
        static void Step(ApplicationStateEnum state, int step, int maxSteps)
        {
            Console.WriteLine("  " + state + " step " + step + " of " + maxSteps);
        }

        static void Show(string request, bool result)
        {
            Console.WriteLine(request + ": " + result);
        }

        public static void Main()
        {
            ApplicationStateManager manager = ApplicationStateManager.GetInstance();
            // The order matters: a request is refused and prints False unless the previous state
            // was reached.
            foreach (ApplicationStateEnum state in new[] { ApplicationStateEnum.Connected, ApplicationStateEnum.Initialized, ApplicationStateEnum.Running })
            {
                Show(state.ToString(), manager.RequestApplicationState(state, Step));
            }

            foreach (ProjectStateEnum state in new[] { ProjectStateEnum.Opening, ProjectStateEnum.Opened, ProjectStateEnum.Saving, ProjectStateEnum.Saved })
            {
                Show("Project " + state, manager.RequestProjectState(state));
            }
            // Autosave leaves the project state alone, so IsProjectOpened still prints True.
            manager.RequestAutoSaved();
            Console.WriteLine("Autosaved, project opened: " + manager.IsProjectOpened);
            Show("Project " + ProjectStateEnum.Closing, manager.RequestProjectState(ProjectStateEnum.Closing));
            Show("Project " + ProjectStateEnum.Closed, manager.RequestProjectState(ProjectStateEnum.Closed));

            Show("Simulator " + SimulatorStateEnum.SimulationRunning, manager.RequestSimulatorState(SimulatorStateEnum.SimulationRunning));
            Console.WriteLine("Simulator state: " + manager.CurrentSimulatorState);

            // Stopped is refused unless ShutDownAccepted was granted first.
            Show(ApplicationStateEnum.ShutDownAccepted.ToString(), manager.RequestApplicationState(ApplicationStateEnum.ShutDownAccepted, Step));
            Show(ApplicationStateEnum.Stopped.ToString(), manager.RequestApplicationState(ApplicationStateEnum.Stopped, Step));
        }
    }
}
