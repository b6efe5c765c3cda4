using GalaSoft.MvvmLight;

namespace Console_Administrator_Tool.Models
{
    public enum ToastMessageLevel
    {
        General
    }

    public class UserToastMessageModel : ObservableObject
    {
        private bool _isClosing;

        public UserToastMessageModel(ToastMessageLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        public UserToastMessageModel(UserToastMessageModel other) : this(other.Level, other.Message)
        {
        }

        public ToastMessageLevel Level { get; }

        public string Message { get; }

        public bool IsClosing
        {
            get { return _isClosing; }
            set { Set(ref _isClosing, value); }
        }
    }
}
