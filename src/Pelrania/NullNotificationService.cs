/*
 * An empty subclass that adds nothing to NotificationService.
 */
namespace Pelrania
{

    public class NullNotificationService : NotificationService
    {
    }

}
