/*
 * Carries one DTMF key change, which key and whether it went Up or Down, plus a one-character text
 * form for the digit and symbol keys.
 */
using System;

namespace TIProInterface
{
    public class DTMFKeyPressedEventArgs : EventArgs
    {
        public enum KeyNumber : short
        {
            Undefined = -1,
            _0 = 0,
            _1,
            _2,
            _3,
            _4,
            _5,
            _6,
            _7,
            _8,
            _9,
            Star,
            Pound,

            MAX
        }
        
        public enum KeyState
        {
            Up,
            Down
        }

        public DTMFKeyPressedEventArgs.KeyState State;

        public DTMFKeyPressedEventArgs(KeyNumber key, KeyState state)
        {
            Key = key;
            State = state;
        }

        public KeyNumber Key { get; set; }

        public string KeyString
        {
            get
            {
                if (Key >= KeyNumber._0 && Key <= KeyNumber._9)
                { 
                    // Takes the second character of the member name, so _7 yields "7".
                    return new string(Key.ToString()[1], 1);
                }
                else if (Key == KeyNumber.Star)
                {
                    return "*";
                }
                else if (Key == KeyNumber.Pound)
                {
                    return "#";
                }

                // Undefined and MAX fall through to an empty string.
                return "";
            }
        }
    }
}
