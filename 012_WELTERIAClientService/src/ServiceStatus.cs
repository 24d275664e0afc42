/*
 * Connection states; a disconnect awaiting retry is kept apart from a plain one.
 */
namespace WELTERIA.ClientService
{
    public enum ServiceStatus
    {
        Disconnected, SigningIn, Connecting, Connected, Reconnecting, Disconnecting, DisconnectedPendingRetry
    }
}
