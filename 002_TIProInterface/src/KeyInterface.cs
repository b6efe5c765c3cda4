/*
 * Turns native telephony key callbacks into DTMFKeyPressed and CustomizableButtonPressed events,
 * and keeps the last known Up or Down state of each key for polling. The constructor stores both
 * callback delegates in fields, and Initialize then hands them to the native library for each
 * detected telephony device. Each callback updates its state array before raising the event, so
 * handlers see state that already matches the event. The getters read those arrays directly.
 */
using System;
using System.Linq;
using NLog;

namespace TIProInterface
{
    public class KeyInterface
    {
        private readonly ILogger Logger;
        /// <summary>
        /// Held in readonly fields so the delegates passed to native code stay referenced, and are
        /// not garbage-collected, while this object is reachable.
        /// </summary>
        private readonly NativeMethods.KeyCallback TelephonyContentCapturedCallback;
        private readonly NativeMethods.KeyStatusCallback KeyStatusCapturedCallback;

        public event EventHandler<DTMFKeyPressedEventArgs> DTMFKeyPressed;
        public event EventHandler<CustomizableButtonPressedEventArgs> CustomizableButtonPressed;

        /// <summary>
        /// Matches the six usages, 1 to 6, that the content callback maps to custom buttons.
        /// </summary>
        private const int MaxCustomButtons = 6;

        /// <summary>
        /// State of each customizable buttons on the phone
        /// </summary>
        private readonly CustomizableButtonPressedEventArgs.KeyState[] _customButtonState = new CustomizableButtonPressedEventArgs.KeyState[MaxCustomButtons];

        /// <summary>
        /// Indexed by KeyNumber values 0 to 11 and sized by its MAX member (12).
        /// </summary>
        private readonly DTMFKeyPressedEventArgs.KeyState[] _dtmfKeyState = new DTMFKeyPressedEventArgs.KeyState[(int)DTMFKeyPressedEventArgs.KeyNumber.MAX];

        internal KeyInterface(ILogger logger)
        {
            Logger = logger;

            TelephonyContentCapturedCallback = OnTelephonyContentCaptured;
            KeyStatusCapturedCallback = OnNewStatusCaptured;

            // Key state is considered Up by default.
            for (var i = 0; i < MaxCustomButtons; i++)
                _customButtonState[i] = CustomizableButtonPressedEventArgs.KeyState.Up;
            for (var i = 0; i < (int)DTMFKeyPressedEventArgs.KeyNumber.MAX; i++)
                _dtmfKeyState[i] = DTMFKeyPressedEventArgs.KeyState.Up;
        }

        /// <summary>
        /// Initialize key interface
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            var initialized = false;

            // Each device index from 0 to count-1 is registered with the same two delegates; when
            // no device is found, nothing is registered.
            int nbTelephonyDevices = NativeMethods.HIDGetNumOfDetectedTelephonyDevices();
            if (nbTelephonyDevices > 0)
            {
                // Initialized unless a registration below fails
                initialized = true;
                for (int i = 0; i < nbTelephonyDevices; i++)
                {
                    // Register callback: callback for telephonyContent and callback for setStatus
                    var registerCallbackResult = NativeMethods.HIDRegisterTelephonyCallbacks(
                        (ushort)i
                        , TelephonyContentCapturedCallback
                        , KeyStatusCapturedCallback
                    );
                    // A failed registration is logged and the loop moves on to the next device.
                    if (registerCallbackResult != NativeMethods.API_ERR_None)
                    {
                        Logger.Info($"Error: {nameof(registerCallbackResult)}={registerCallbackResult}");
                        initialized = false;
                    }
                }
            }
            
            return initialized;
        }

        #region Key Events

        /// <summary>
        /// Called when a 'customizable telephony device' key event is received
        /// (see HID telephony device class - http://www.usb.org/developers/hidpage#Previously_Released_Documents)
        /// </summary>
        /// <param name="nID">identifier of the hid device</param>
        /// <param name="nUsagePage">HID usage page</param>
        /// <param name="nLinkUsage">HID link usage</param>
        /// <param name="nUsage">HID usage</param>
        /// <param name="pressed">key is currently pressed</param>
        private int OnTelephonyContentCaptured(ushort nID, ushort nUsagePage, ushort nLinkUsage, ushort nUsage, byte pressed)
        {
            // Exceptions, including any thrown by event handlers, are caught and logged so they do
            // not reach the native caller; 0 is returned either way.
            try
            {
                // If nUsage is custom button
                if (nUsage >= 1 && nUsage <= MaxCustomButtons)
                {
                    // Usage 1 gives button value 0 and usage 6 gives value 5, which is also the
                    // index into _customButtonState.
                    var customButton = (CustomizableButtonPressedEventArgs.ButtonNumber)(nUsage - 1);
                    // Any nonzero pressed byte means Down.
                    var keyState = pressed == 0 ? CustomizableButtonPressedEventArgs.KeyState.Up : CustomizableButtonPressedEventArgs.KeyState.Down;
                    _customButtonState[(byte)customButton] = keyState;
                    CustomizableButtonPressed?.Invoke(this, new CustomizableButtonPressedEventArgs(customButton, keyState));
                }
                // Ignore Hook Switch and switch hook button presses
                else if (nUsage == 7 || nUsage == 32 || nUsage == 47)
                { }
                // If nUsage is DTMF Telephone key pressed
                else if (nUsage >= 176 && nUsage <= 187)
                {
                    // Usage 176 maps to _0 and 187 to Pound; for example, 186 gives 10, which is
                    // Star.
                    var dtmfKey = (DTMFKeyPressedEventArgs.KeyNumber)(nUsage - 176);
                    var keyState = pressed == 0 ? DTMFKeyPressedEventArgs.KeyState.Up : DTMFKeyPressedEventArgs.KeyState.Down;
                    _dtmfKeyState[(short)dtmfKey] = keyState;
                    DTMFKeyPressed?.Invoke(this, new DTMFKeyPressedEventArgs(dtmfKey, keyState));
                }
            }
            catch (Exception e)
            {
                Logger.Error($"OnTelephonyContentCaptured exception: {e.Message}");
            }
            return 0;
        }

        /// <summary>
        /// Called when the status of the 'customizable telephony' key changes
        /// </summary>
        /// <param name="nID">identifier of the hid device</param>
        /// <param name="nStatus">the new status</param>
        /// <param name="errorCode">the error code</param>
        /// <param name="rfuParam">unused</param>
        private int OnNewStatusCaptured(ushort nID, int nStatus, int errorCode, int rfuParam)
        {
            // Status changes are only logged; no state change or event follows.
            Logger.Info($"OnNewStatusCaptured: nID={nID} nStatus={nStatus}");

            return 0;
        }

        #endregion

        #region Custom Buttons

        /// <summary>
        /// Returns the states of all custom buttons.
        /// </summary>
        public CustomizableButtonPressedEventArgs.KeyState[] GetCustomButtonStates()
        {
            // Returns the stored array itself, so a caller that writes into it changes the tracked
            // state.
            return _customButtonState;
        }

        /// <summary>
        /// Returns true if given custom buttons' states are all equal to the provided array.
        /// </summary>
        public bool ButtonStatesMatches(CustomizableButtonPressedEventArgs.KeyState[] keyStates)
        {
            // Compares element by element in order; an array of a different length returns false,
            // and a null argument makes SequenceEqual throw.
            return _customButtonState.SequenceEqual(keyStates);
        }

        /// <summary>
        /// Returns the state of given custom button (Up or Down).
        /// </summary>
        public CustomizableButtonPressedEventArgs.KeyState GetCustomButtonKeyState(CustomizableButtonPressedEventArgs.ButtonNumber customButton)
        {
            // The byte cast indexes the array directly, so a button value of 6 or more throws
            // IndexOutOfRangeException.
            return _customButtonState[(byte)customButton];
        }

        #endregion

        #region DTMF

        public DTMFKeyPressedEventArgs.KeyState GetDTMFKeyState(DTMFKeyPressedEventArgs.KeyNumber dtmfKey)
        {
            // Undefined (-1) and MAX (12) fall outside the array and throw.
            return _dtmfKeyState[(short)dtmfKey];
        }

        #endregion
    }
}
