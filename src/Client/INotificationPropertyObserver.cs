/*
 * Callback contract: OnPropertyChanged takes no arguments.
 */
namespace Ralvitra.Client
{
    public interface INotificationPropertyObserver
    {
        void OnPropertyChanged();
    }
}
