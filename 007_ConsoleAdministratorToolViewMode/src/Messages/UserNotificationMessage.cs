/*
 * Wraps one toast model so it can be sent as a message. Each constructor builds a new
 * UserToastMessageModel, using the General level and empty text when no level or text is passed.
 */
using Console_Administrator_Tool.Models;

namespace Console_Administrator_Tool.ViewModel.Messages
{
    public class UserNotificationMessage
    {
        public UserNotificationMessage()
        {
            Message = new UserToastMessageModel(ToastMessageLevel.General, string.Empty);
        }
        public UserNotificationMessage(string notification)
        {
            Message = new UserToastMessageModel(ToastMessageLevel.General, notification);
        }

        public UserNotificationMessage(ToastMessageLevel notificationStatus, string notification)
        {
            Message = new UserToastMessageModel(notificationStatus, notification);
        }

        /// <summary>
        /// Message holds a newly constructed model made from the argument, not the passed instance
        /// itself.
        /// </summary>
        public UserNotificationMessage(UserToastMessageModel notification)
        {
            Message = new UserToastMessageModel(notification);
        }

        public UserToastMessageModel Message { get; set; }
    }
}
