/*
 * Four connection states; NotConfigured is listed first, so it is the enum's default value.
 */
namespace ERP_PrintIntegrator.Enums
{
    public enum ElranexConnectionStatus
    {
        NotConfigured,
        Connected,
        Disconnected,
        Reconnecting
    }
}
