/*
 * Drives the process-wide ApplicationStateManager through its whole lifecycle in one ordered test,
 * checking each request's result and the exact sequence of component callbacks recorded in a
 * shared log. Helpers expand shorthand expectations, inject vetoes and interleave step-progress
 * entries with component calls. Further tests check port naming and the errors raised when a part
 * conflicts or fails while its component is built. Parallel runs are disabled because every test
 * shares the static log, the veto set and the one-per-process manager.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ComponentFoundation.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using torneTec.SystemDesk.ComponentFoundation;
    using torneTec.SystemDesk.ComponentFoundation.Exceptions;
    using Xunit;

    public class ApplicationStateManagerTests
    {
        /// <summary>
        /// Shared with every RecordingComponent and RunnerPart, so it holds calls from all
        /// components in the order they happened.
        /// </summary>
        static List<string> Log { get { return RecordingComponent.Log; } }

        /// <summary>
        /// Asserts a request's result and the calls it made; "*." stands for Provider, then Consumer.
        /// </summary>
        static void Expect(bool result, params string[] calls)
        {
            Assert.True(result);
            List<string> expected = new List<string>();
            foreach (string call in calls)
            {
                // "*.ProjectSaved".Substring(1) is ".ProjectSaved", giving Provider.ProjectSaved
                // then Consumer.ProjectSaved, the order the manager calls the configured
                // components.
                expected.AddRange(call.StartsWith("*.") ? new[] { "Provider" + call.Substring(1), "Consumer" + call.Substring(1) } : new[] { call });
            }
            Assert.Equal(expected, Log);
            // Clearing makes the next Expect or Vetoed see only the calls of its own request.
            Log.Clear();
        }

        static void Vetoed(string veto, Func<bool> request)
        {
            RecordingComponent.Vetoes.Add(veto);
            try
            {
                // A vetoed request returns false before any component is notified, so nothing is
                // logged.
                Assert.False(request());
                Assert.Empty(Log);
            }
            finally
            {
                // Cleared in finally so a failed assertion does not leave the veto refusing later
                // requests.
                RecordingComponent.Vetoes.Clear();
            }
        }

        static void Steps(ApplicationStateEnum state, int step, int maxSteps)
        {
            // Progress entries such as "Connected 1/2" land in the same log, so their position
            // between component calls is checked too.
            Log.Add(state + " " + step + "/" + maxSteps);
        }

        /// <summary>
        /// With the configured Provider registered as a second Consumer, the first GetInstance is refused.
        /// </summary>
        static void AssertDuplicateRegistrationRefused()
        {
            string path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            string config = File.ReadAllText(path);
            // Renaming the Provider entry to Consumer makes the configuration list Consumer twice.
            File.WriteAllText(path, config.Replace("Tests.Provider,", "Tests.Consumer,"));
            // Forces ConfigurationManager to reread the section from disk instead of its cached
            // copy.
            ConfigurationManager.RefreshSection("SDComponents");
            try
            {
                Assert.Throws<ApplicationException>(() => ApplicationStateManager.GetInstance());
            }
            finally
            {
                // The original file is restored in finally so the later GetInstance loads Provider
                // and Consumer.
                File.WriteAllText(path, config);
                ConfigurationManager.RefreshSection("SDComponents");
            }
        }

        /// <summary>
        /// The manager is one per process, so the whole lifecycle runs here in order.
        /// </summary>
        [Fact]
        public void LifecycleRunsThroughEveryState()
        {
            // Components load in configuration order.
            AssertDuplicateRegistrationRefused();
            // The refused attempt may have recorded calls, and it leaves no instance, so the next
            // GetInstance creates the components afresh.
            Log.Clear();
            ApplicationStateManager manager = ApplicationStateManager.GetInstance();
            // A second GetInstance returns the same manager and creates nothing new; each
            // component runs CreateParts then CreateMultiPorts before the next one starts.
            Expect(manager == ApplicationStateManager.GetInstance(),
                "Provider.CreateParts", "Provider.CreateMultiPorts", "Consumer.CreateParts", "Consumer.CreateMultiPorts");

            // The part knows its component and is found under each of its interfaces.
            MultiPort registry = new MultiPort();
            RunnerPart runner = Assert.IsType<RunnerPart>(registry.GetService(typeof(IRunnableAdmin)));
            Assert.NotNull(runner.Owner);
            Assert.Same(runner, registry.GetService<IServiceB>());
            // Interface0 to Interface2 resolve IRunnableAdmin, IServiceB and IServiceC, all
            // registered to the one part.
            Assert.Equal(new object[] { runner, runner, runner }, new ServicesPort().All);

            // Requests out of order change nothing.
            Assert.False(manager.RequestApplicationState(ApplicationStateEnum.Running));
            Assert.False(manager.RequestApplicationState(ApplicationStateEnum.ShutDownAccepted));
            Assert.Empty(Log);
            // All components connect their provided side before any connects its required side;
            // the callback reports step 0 before the first phase and maxSteps after the last.
            Expect(manager.RequestApplicationState(ApplicationStateEnum.Connected, Steps),
                "Connected 0/2", "*.ConnectProvided", "Connected 1/2", "*.ConnectRequired", "Connected 2/2");
            Assert.True(manager.IsConnected);
            Expect(manager.RequestApplicationState(ApplicationStateEnum.Initialized),
                "*.InitializeComponents", "*.PrepareToStart", "*.StartupCompleted");
            // The Is flags report only the current state, so IsConnected turns false once
            // Initialized.
            Assert.True(manager.IsInitialized && !manager.IsConnected);
            // Project requests are refused until the application is Running.
            Assert.False(manager.RequestProjectState(ProjectStateEnum.Opening));
            // Run is called on the IRunnableAdmin part only after every component's OnRunning.
            Expect(manager.RequestApplicationState(ApplicationStateEnum.Running, Steps),
                "Running 0/1", "Running 1/1", "*.OnRunning", "RunnerPart.Run");
            Assert.True(manager.IsRunning);
            Assert.False(manager.RequestApplicationState(ApplicationStateEnum.Connected));

            // Open, save and close, each vetoable; asking for the current state again fails.
            Vetoed("Opening", () => manager.RequestProjectState(ProjectStateEnum.Opening));
            Expect(manager.RequestProjectState(ProjectStateEnum.Opening), "*.ProjectOpening");
            Expect(manager.RequestProjectState(ProjectStateEnum.Opened), "*.ProjectOpened");
            Assert.True(manager.IsProjectOpened);
            Assert.False(manager.RequestProjectState(ProjectStateEnum.Opened));
            Vetoed("Saving", () => manager.RequestProjectState(ProjectStateEnum.Saving));
            Expect(manager.RequestProjectState(ProjectStateEnum.Saving), "*.ProjectSaving");
            Expect(manager.RequestProjectState(ProjectStateEnum.Saved), "*.ProjectSaved");
            Assert.True(manager.IsProjectOpened);

            // Autosave notifies all components and keeps the project state.
            manager.RequestAutoSaved();
            // The request has no result, so Expect checks IsProjectOpened instead, which stays
            // true.
            Expect(manager.IsProjectOpened, "*.ProjectAutosaving", "*.ProjectAutosaved");

            Vetoed("Closing", () => manager.RequestProjectState(ProjectStateEnum.Closing));
            Expect(manager.RequestProjectState(ProjectStateEnum.Closing), "*.ProjectClosing");
            Expect(manager.RequestProjectState(ProjectStateEnum.Closed), "*.ProjectClosed");
            Assert.True(manager.IsProjectClosed);
            manager.RequestAutoSaved();
            // With the project closed, autosave notifies nobody.
            Assert.Empty(Log);
            Expect(manager.RequestProjectState(ProjectStateEnum.Opening), "*.ProjectOpening");
            // Closed is accepted straight from Opening, notifying only ProjectClosed with no
            // Closing step.
            Expect(manager.RequestProjectState(ProjectStateEnum.Closed), "*.ProjectClosed");

            // The simulator state is set.
            Assert.True(manager.RequestSimulatorState(SimulatorStateEnum.SimulationPaused));
            Assert.Equal(SimulatorStateEnum.SimulationPaused, manager.CurrentSimulatorState);

            // A component vetoes shutdown; Stopped needs ShutDownAccepted and empties the registry.
            Vetoed("ShutDown", () => manager.RequestApplicationState(ApplicationStateEnum.ShutDownAccepted));
            Assert.True(manager.IsRunning);
            Assert.False(manager.RequestApplicationState(ApplicationStateEnum.Stopped));
            // Accepting shutdown notifies no recorded callback; the components only answer
            // ShutDownRequestImpl.
            Expect(manager.RequestApplicationState(ApplicationStateEnum.ShutDownAccepted));
            Expect(manager.RequestApplicationState(ApplicationStateEnum.Stopped, Steps),
                "Stopped 0/2", "*.StartShutDown", "Stopped 1/2", "*.DisconnectComponents", "Stopped 2/2");
            // After Stopped the registry no longer returns the part.
            Assert.Null(registry.GetService(typeof(IRunnableAdmin)));
        }

        [Fact]
        public void PortsCarryNameComponentAndInterface()
        {
            Consumer consumer = new Consumer();
            // Constructing a Consumer runs its CreateMultiPorts; the Type overload stores the
            // interface's simple name, as the string overload does.
            Assert.Equal(new[] { "In", "Consumer", "IServiceB" },
                new[] { consumer.NamedPort.Name, consumer.NamedPort.ComponentName, consumer.NamedPort.InterfaceType });
            Assert.Equal(new[] { "Out", "Consumer", "IServiceC" },
                new[] { consumer.TypedPort.Name, consumer.TypedPort.ComponentName, consumer.TypedPort.InterfaceType });
        }

        [Fact]
        public void DifferentPartForRegisteredInterfaceIsRefused()
        {
            // Two separate ConflictPart instances under IConflicting make the constructor throw.
            Assert.Throws<ApplicationException>(() => new ConflictingComponent());
        }

        [Fact]
        public void ThrowingPartConstructorNamesComponentPartAndCause()
        {
            // The part's exception is kept as InnerException, and the message names the component,
            // the part and the cause.
            CreateIncludedComponentPartException e = Assert.Throws<CreateIncludedComponentPartException>(() => new ThrowingComponent());
            Assert.IsType<InvalidOperationException>(e.InnerException);
            Assert.Contains("ThrowingComponent", e.Message);
            Assert.Contains("ThrowingPart", e.Message);
            Assert.Contains("part is broken", e.Message);
        }
    }
}
