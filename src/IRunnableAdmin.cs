namespace torneTec.SystemDesk.ComponentFoundation
{
    /// <summary>
    /// Interface for Objects implementing the connection of the runnable.
    /// </summary>
    public interface IRunnableAdmin
    {
        /// <summary>
        /// Method to be called on the runnable existing. This should start the application.
        /// </summary>
        void Run();

        /// <summary>
        /// Connects a system desk execution class. This operation could only be proceeded while the application
        /// is in the initial stage. It will enable the running runnable object to work with the execution class elements.
        /// </summary>
        /// <param name="systemDeskExecutionClass">the class containing all the shared code of the automation and the mainapplication.</param>
        void Run(IComponentAdmin systemDeskExecutionClass);

        /// <summary>
        /// Stops the Running applications.
        /// </summary>
        void Stop();

        /// <summary>
        /// Stops the Running applications.
        /// </summary>
        void StopByAutomation();

        /// <summary>
        /// Gets the actual working state of the runnable application control.
        /// </summary>
        /// <returns></returns>
        bool GetActualState();
    }
}
