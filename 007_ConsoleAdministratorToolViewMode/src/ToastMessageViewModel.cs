/*
 * Keeps the list of visible toasts. Each UserNotificationMessage sent through the default
 * messenger is inserted at the top, marked IsClosing after six seconds, and removed 1.2 seconds
 * later.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Console_Administrator_Tool.Models;
using Console_Administrator_Tool.ViewModel.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Console_Administrator_Tool.ViewModel
{
    public class ToastMessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Seconds a toast stays before IsClosing is set.
        /// </summary>
        private static int TimeToDisplay = 6;
        public ObservableCollection<UserToastMessageModel> Messages { get; set; }

        public ToastMessageViewModel()
        {
            Messages = new ObservableCollection<UserToastMessageModel>();

            Messenger.Default.Register<UserNotificationMessage>(this, message =>
            {
                AddMessage(message.Message);
            });
        }

        /// <summary>
        /// async void lets the messenger handler return at once, so several toasts can count down
        /// in parallel.
        /// </summary>
        private async void AddMessage(UserToastMessageModel toastModel)
        {
            Messages.Insert(0, toastModel);
            await Task.Delay(new TimeSpan(0, 0, TimeToDisplay));
            toastModel.IsClosing = true;
            await Task.Delay(TimeSpan.FromSeconds(1.2));
            Messages.Remove(toastModel);
        }
    }
}
