/*
 * Chat entry kind; Message is 0, so an unset EntryType reads as Message.
 */
namespace Ralvitra.Services.Model
{
    public enum ChatEntryType : int
    {
        Message = 0,
        Notification = 10
    }
}
