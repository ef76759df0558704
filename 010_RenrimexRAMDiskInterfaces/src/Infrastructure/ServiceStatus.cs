namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    public enum ServiceStatus
    {
        NotDetected,
        Stopped,
        Running,
        Installing,
        Removing
    }
}
