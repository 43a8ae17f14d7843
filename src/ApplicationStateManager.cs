namespace torneTec.SystemDesk.ComponentFoundation
{
    /// <summary>
    /// This class stores the current ApplicationStateManager of SystemDesk.
    /// All actions to alternate the different statuses of the applications,
    /// went by this class. Refer to this to load projects, run simulations
    /// or shutdown the application.
    /// </summary>
    public class ApplicationStateManager
    {
        /// <summary>
        /// The main component holding all components of the application.
        /// It is created together with the manager.
        /// </summary>
        private MainComponent mainComponent = null;

        /// <summary>
        /// The current application state is used to check that the operations will be proceeded in the correct order.
        /// </summary>
        ApplicationStateEnum currentApplicationState = ApplicationStateEnum.Initial;

        /// <summary>
        /// The current project state is used to check that the operations will be proceeded in the correct order.
        /// </summary>
        ProjectStateEnum currentProjectState = ProjectStateEnum.Closed;

        /// <summary>
        /// The current simulator state is used to check that the operations will be proceeded in the correct order.
        /// </summary>
        SimulatorStateEnum currentSimulatorState = SimulatorStateEnum.Idle;

        /// <summary>
        /// The singleton instance of the ApplicationStateManager.
        /// </summary>
        private static ApplicationStateManager instance = null;

        /// <summary>
        /// Private Constructor for the singleton class pattern.
        /// </summary>
        private ApplicationStateManager(MainComponent sdApplication)
        {
            // The manager keeps this component for its whole life; every lifecycle step below
            // walks its component list.
            this.mainComponent = sdApplication;
        }

        /// <summary>
        /// Lazily created singleton.
        /// </summary>
        /// <returns>the instance of the manager.</returns>
        public static ApplicationStateManager GetInstance()
        {
            // No locking, so two threads calling this for the first time can each build a
            // MainComponent and load the configured components twice.
            if (instance == null)
            {
                // Building MainComponent resolves and constructs every configured component, so
                // the first call here does all component creation.
                instance = new ApplicationStateManager(new MainComponent());
            }
            return instance;
        }

        /// <summary>
        /// Progress callback: step runs from 0 to maxSteps, so a step-by-step caller sees maxSteps
        /// + 1 calls per transition.
        /// </summary>
        public delegate void InternalStepsDelegate(ApplicationStateEnum requestedState, int step, int maxSteps);

        /// <summary>
        /// The method initializes the SystemDesk-Application with the given state.
        /// </summary>
        /// <param name="state">the ApplicationState to request.</param>
        /// <returns>If the specified state is set.</returns>
        public bool RequestApplicationState(ApplicationStateEnum state)
        {
            return RequestApplicationState(state, null);
        }

        /// <summary>
        /// The method passes the specified application state to the SystemDesk-Application
        /// </summary>
        /// <param name="state"> State to be set.</param>
        /// <returns>True, if state is set.</returns>
        public bool RequestApplicationState(ApplicationStateEnum state, InternalStepsDelegate steps)
        {
            // Each target state is reached only from its predecessor; a request from any other
            // state leaves the state unchanged and returns whether it already equals the target.
            switch (state)
            {
                case ApplicationStateEnum.Initial:
                    // Initial cannot be re-entered; this only reports whether nothing has happened
                    // yet.
                    return (this.currentApplicationState == ApplicationStateEnum.Initial);

                case ApplicationStateEnum.Connected:
                    return Connect(steps);

                case ApplicationStateEnum.Initialized:
                    return Initialize(steps);

                case ApplicationStateEnum.Running:
                    return Run(steps);

                // A shutdown takes two requests: ShutDownAccepted lets components veto, and
                // Stopped actually tears down.
                case ApplicationStateEnum.ShutDownAccepted:
                    // Transition only for shut down
                    return RequestShutDown(steps);

                case ApplicationStateEnum.Stopped:
                    return ShutDown(steps);

                default:
                    // unknown request
                    return false;
            }
        }

        /// <summary>
        /// The method passes the given project state to the SystemDesk-Application.
        /// </summary>
        /// <param name="state">The SD-Application should get.</param>
        /// <returns>Whether the state was set or not.</returns>
        public bool RequestProjectState(ProjectStateEnum state)
        {
            // Check if request state has to be prevented
            if (this.currentProjectState == state)
            {
                // Asking for the current project state again always fails, even where the
                // transition itself would allow it.
                return false;
            }

            // Stays false for any value outside the switch, so an unknown state is rejected.
            bool returnBool = false;
            switch (state)
            {
                case ProjectStateEnum.Opening:
                    returnBool = OpeningProject();
                    break;

                case ProjectStateEnum.Opened:
                    returnBool = OpenedProject();
                    break;

                case ProjectStateEnum.Closing:
                    returnBool = ClosingProject();
                    break;

                case ProjectStateEnum.Closed:
                    returnBool = ClosedProject();
                    break;

                case ProjectStateEnum.Saving:
                    returnBool = SavingProject();
                    break;

                case ProjectStateEnum.Saved:
                    returnBool = SavedProject();
                    break;
            }

            // if all project components got the request to saved the state to opened
            if (returnBool && state != ProjectStateEnum.Saved)
            {
                // Saved is never stored: SavedProject has already moved the state back to Opened,
                // and a Saved request returns what SavedProject returned.
                this.currentProjectState = state;
                return true;
            }
            return returnBool;
        }

        /// <summary>
        /// Requests the specified simulator state of the applications state machine.
        /// </summary>
        /// <param name="state">Simulator state to set</param>
        /// <returns>True, if state is set successfully.</returns>
        public bool RequestSimulatorState(SimulatorStateEnum state)
        {
            // No transition check: any simulator state is accepted from any other, and the call
            // always returns true.
            this.currentSimulatorState = state;
            return true;
        }

        /// <summary>
        /// Returns the simulator state.
        /// </summary>
        public SimulatorStateEnum CurrentSimulatorState
        {
            get
            {
                return this.currentSimulatorState;
            }
        }

        #region StateProperties

        /// <summary>
        /// Returns true if system is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ((this.currentApplicationState == ApplicationStateEnum.Connected));
            }
        }

        /// <summary>
        /// Returns true if system is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return ((this.currentApplicationState == ApplicationStateEnum.Initialized));
            }
        }

        /// <summary>
        /// Returns true if system is connected and running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return ((this.currentApplicationState == ApplicationStateEnum.Running));
            }
        }

        /// <summary>
        /// Returns true if a project is in state opened
        /// </summary>
        public bool IsProjectOpened
        {
            get
            {
                return (this.currentProjectState == ProjectStateEnum.Opened);
            }
        }

        /// <summary>
        /// Returns true if a project is in state closed
        /// </summary>
        public bool IsProjectClosed
        {
            get
            {
                return (this.currentProjectState == ProjectStateEnum.Closed);
            }
        }

        /// <summary>
        /// Returns true if system is shutting down.
        /// </summary>
        public bool IsShutDownAccepted
        {
            get
            {
                return ((this.currentApplicationState == ApplicationStateEnum.ShutDownAccepted));
            }
        }

        #endregion StateProperties

        #region applicationStateRequests

        /// <summary>
        /// Reports progress only when a callback was supplied; a null delegate makes every report a
        /// no-op.
        /// </summary>
        void CallInternalStepsDelegate(ApplicationStateEnum requestedState, InternalStepsDelegate steps, int step, int maxSteps)
        {
            if (steps != null)
            {
                steps(requestedState, step, maxSteps);
            }

        }
        /// <summary>
        /// The method connects all SD-Components together, first the provided and then the required ports.
        /// </summary>
        /// <param name="steps">Optional callback reporting the progress.</param>
        /// <returns>True, if ApplicationState is 'Connected'.</returns>
        private bool Connect(InternalStepsDelegate steps)
        {
            // Runs once from Initial; calling again when already Connected returns true without
            // connecting anything.
            if (this.currentApplicationState == ApplicationStateEnum.Initial)
            {
                // Two phases, reported as steps 0, 1 and 2 of 2.
                CallInternalStepsDelegate(ApplicationStateEnum.Connected, steps, 0, 2);
                // First connect all provided parts/ports.
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                    {
                        comp.ConnectProvided();
                    });
                CallInternalStepsDelegate(ApplicationStateEnum.Connected, steps, 1, 2);
                // Than connect all required parts/ports.
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                {
                    comp.ConnectRequired();
                });
                this.currentApplicationState = ApplicationStateEnum.Connected;
                CallInternalStepsDelegate(ApplicationStateEnum.Connected, steps, 2, 2);
            }

            return currentApplicationState == ApplicationStateEnum.Connected;
        }

        /// <summary>
        /// Executes the initialize procedure for all SD-Components, after all multiports are connected.
        /// </summary>
        /// <returns>Whether completed successfully.</returns>
        private bool Initialize(InternalStepsDelegate steps)
        {
            // Check if state sequence is correct
            if (this.currentApplicationState == ApplicationStateEnum.Connected)
            {
                // Three phases, each run across all components before the next starts; reported as
                // steps 0 to 3 of 3.
                CallInternalStepsDelegate(ApplicationStateEnum.Initialized, steps, 0, 3);
                // after all multiports are connected together, the initialize method of all SD-Components will be executed
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                {
                    comp.InitializeComponents();
                });
                CallInternalStepsDelegate(ApplicationStateEnum.Initialized, steps, 1, 3);
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                {
                    comp.PrepareToStart();
                });
                CallInternalStepsDelegate(ApplicationStateEnum.Initialized, steps, 2, 3);
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                {
                    comp.StartupCompleted();
                });

                // set new state initialized
                this.currentApplicationState = ApplicationStateEnum.Initialized;
                CallInternalStepsDelegate(ApplicationStateEnum.Initialized, steps, 3, 3);
            }

            return (this.currentApplicationState == ApplicationStateEnum.Initialized);
        }

        /// <summary>
        /// Executes the operation for passing the 'run' command, the SD-Application should be running.
        /// </summary>
        /// <returns>True, if the method was successfully (e.g. state is in initialized and the final state is running).</returns>
        private bool Run(InternalStepsDelegate steps)
        {
            // Check current app state
            if (this.currentApplicationState == ApplicationStateEnum.Initialized)
            {
                CallInternalStepsDelegate(ApplicationStateEnum.Running, steps, 0, 1);
                // set new state running
                this.currentApplicationState = ApplicationStateEnum.Running;

                // Looked up before OnRunning; if no part registered IRunnableAdmin this is null
                // and the Run call below throws after the state is already Running.
                IRunnableAdmin runnable = MultiPort.DefaultPort.GetService<IRunnableAdmin>();
                CallInternalStepsDelegate(ApplicationStateEnum.Running, steps, 1, 1);
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                    {
                        comp.OnRunning();
                    });

                // Called after every component has handled OnRunning.
                runnable.Run();
            }

            return ((this.currentApplicationState == ApplicationStateEnum.Running));
        }

        #endregion applicationStateRequests

        private bool OpeningProject()
        {
            // Opening requires a running application and a closed project.
            bool returnBool = IsRunning; // SD-Application must be 'running'
            returnBool = returnBool && (this.currentProjectState == ProjectStateEnum.Closed); // project must be closed

            // Any single component can veto; components after the first false are not asked, and
            // none is told about the open.
            returnBool = returnBool && this.mainComponent.DoAndForAllComponents<IProjectAdmin>(comp => comp.ProjectAllowOpening());
            if (returnBool)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectOpening();
                    });
                return true;
            }

            return false;
        }


        /// <summary>
        /// Opened is accepted after Opening, Closing, Saving or Saved, so a refused close or save
        /// can return to Opened.
        /// </summary>
        private bool OpenedProject()
        {
            if (this.currentProjectState == ProjectStateEnum.Opening ||
                this.currentProjectState == ProjectStateEnum.Closing ||
                this.currentProjectState == ProjectStateEnum.Saving ||
                this.currentProjectState == ProjectStateEnum.Saved)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectOpened();
                    });

                return true;
            }
            return false;
        }

        /// <summary>
        /// Closing is allowed only from Opened and only if no component vetoes.
        /// </summary>
        private bool ClosingProject()
        {
            bool returnBool = this.currentProjectState == ProjectStateEnum.Opened;
            returnBool = returnBool && this.mainComponent.DoAndForAllComponents<IProjectAdmin>(comp => comp.ProjectAllowClosing());
            if (returnBool)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectClosing();
                    });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closed is accepted after Closing, or after Opening when an open is abandoned.
        /// </summary>
        private bool ClosedProject()
        {
            if (this.currentProjectState == ProjectStateEnum.Opening ||
                this.currentProjectState == ProjectStateEnum.Closing)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectClosed();
                    });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saving is allowed only from Opened and only if no component vetoes.
        /// </summary>
        private bool SavingProject()
        {
            bool returnBool = this.currentProjectState == ProjectStateEnum.Opened;
            returnBool = returnBool && this.mainComponent.DoAndForAllComponents<IProjectAdmin>(comp => comp.ProjectAllowSaving());
            if (returnBool)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectSaving();
                    });
                return true;
            }
            return false;
        }

        private bool SavedProject()
        {
            if (this.currentProjectState == ProjectStateEnum.Saving)
            {
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp =>
                    {
                        comp.ProjectSaved();
                    });

                // Sets Opened directly; the caller then refuses to store Saved, so the state after
                // a save is Opened.
                this.currentProjectState = ProjectStateEnum.Opened;
                return true;
            }
            return false;
        }

        private bool RequestShutDown(InternalStepsDelegate steps)
        {
            // Progress is reported even when the request is refused, because the step calls sit
            // outside the checks.
            CallInternalStepsDelegate(ApplicationStateEnum.ShutDownAccepted, steps, 0, 1);
            // Request Shutdown.Dangerous for some components is not allowed as they might be in a dangerous
            // state (driving). Do this first and if this is successfull goon.
            bool returnBool = IsRunning;
            returnBool = returnBool && this.mainComponent.DoAndForAllComponents<IComponentAdmin>(comp => comp.ShutDownRequest());

            if (returnBool)
            {
                this.currentApplicationState = ApplicationStateEnum.ShutDownAccepted;
            }
            CallInternalStepsDelegate(ApplicationStateEnum.ShutDownAccepted, steps, 1, 1);
            // Returns true again on a repeated request while already ShutDownAccepted, because
            // IsRunning is false then but the state still matches.
            return (this.currentApplicationState == ApplicationStateEnum.ShutDownAccepted);
        }

        /// <summary>
        /// Runs only after ShutDownAccepted; the stop goes through StartShutDown on all components,
        /// then disconnection.
        /// </summary>
        private bool ShutDown(InternalStepsDelegate steps)
        {
            // Check if state sequence is correct
            if (IsShutDownAccepted)
            {
                CallInternalStepsDelegate(ApplicationStateEnum.Stopped, steps, 0, 2);
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                    {
                        comp.StartShutDown();
                    });
                CallInternalStepsDelegate(ApplicationStateEnum.Stopped, steps, 1, 2);
                // DisconnectComponents clears the one static service registry, so after the first
                // component runs, no component can look up services.
                this.mainComponent.DoForAllComponents<IComponentAdmin>(comp =>
                    {
                        comp.DisconnectComponents();
                    });

                // set new state stopped
                this.currentApplicationState = ApplicationStateEnum.Stopped;
                CallInternalStepsDelegate(ApplicationStateEnum.Stopped, steps, 2, 2);
            }

            return (this.currentApplicationState == ApplicationStateEnum.Stopped);
        }

        #region autosave
        /// <summary>
        /// Runs whenever no project is Closed, including during Opening or Saving; components have
        /// no veto here and the project state is unchanged.
        /// </summary>
        public void RequestAutoSaved()
        {
            if (!IsProjectClosed)
            {
                // All components finish ProjectAutosaving before any gets ProjectAutosaved.
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp => comp.ProjectAutosaving());
                this.mainComponent.DoForAllComponents<IProjectAdmin>(comp => comp.ProjectAutosaved());

            }
        }
        #endregion
    }
}
