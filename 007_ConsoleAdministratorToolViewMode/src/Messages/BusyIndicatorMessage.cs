/*
 * Carries busy-indicator text with optional timing, which is stored as given. The short
 * constructor makes an untimed message.
 */
namespace Console_Administrator_Tool.ViewModel.Messages
{
    internal class BusyIndicatorMessage
    {
        public BusyIndicatorMessage(string text, bool isTimed, double interval)
        {
            Text = text;
            IsTimed = isTimed;
            Interval = interval;
        }

        /// <summary>
        /// Untimed form: IsTimed is false and Interval is 0.
        /// </summary>
        public BusyIndicatorMessage(string text)
        {
            Text = text;
            IsTimed = false;
            Interval = 0;
        }

        public string Text { get; set; }

        public bool IsTimed { get; set; }

        public double Interval { get; set; }
    }
}
