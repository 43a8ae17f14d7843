/*
 * State sets that ApplicationStateManager tracks. Each application state after Initial can be
 * reached only from the state declared just before it. Simulator states are set without any check.
 */
namespace torneTec.SystemDesk.ComponentFoundation
{
    public enum ApplicationStateEnum
    {
        Initial,
        Connected,
        Initialized,
        Running,
        ShutDownAccepted,
        Stopped
    };

    public enum ProjectStateEnum
    {
        Opening,
        Opened,
        Closing,
        Closed,
        Saving,
        Saved
    };

    public enum SimulatorStateEnum
    {
        Idle,
        Building,
        SimulationRunning,
        SimulationPaused
    };
}
