/*
 * Opens and closes the launcher's windows and keeps one reference per window kind. Each Open
 * method creates a new window, sets the given view model as its DataContext and shows it. The
 * matching Close method clears the window's ProcessClosingEvent flag, closes it and nulls the
 * field. The Is…Open methods only test that field, so they report what this service opened and has
 * not yet closed. The PIN window is modal and is placed relative to the touch login window, which
 * must therefore be open first.
 */
using GalaSoft.MvvmLight.Views;

using Console_Launcher_App.ViewModel;
using Console_Launcher_App.Views;

namespace Console_Launcher_App.Services
{
    /// <summary>
    /// Opens and closes windows.
    /// </summary>
    public class WindowService : IWindowService
    {
        #region Fields

        /// <summary>
        /// Non-null from OpenLoginWindow until CloseLoginWindow; being private, only this class
        /// clears it.
        /// </summary>
        private LoginWindow _loginWindow;

        private Console_Launcher_App.Views.LoginTouchWindow _loginTouchWindow;

        private Console_Launcher_App.Views.DesignSelectionWindow _designSelectionWindow;

        private EnterPinWindow _pinWindow;

        private Console_Launcher_App.Views.ErrorWindow _errorWindow;

        private Console_Launcher_App.Views.ConnectionErrorWindow _connectionErrorWindow;

        private Console_Launcher_App.Views.SpalshScreen _splashScreenWindow;
        #endregion

        #region Methods

        /// <summary>
        /// A second call creates another window, and the field then refers only to the newest one.
        /// </summary>
        public void OpenLoginWindow(LoginViewModel viewModel)
        {
            _loginWindow = new LoginWindow();
            _loginWindow.DataContext = viewModel;
            _loginWindow.Show();
            _loginWindow.Activate();
        }

        public bool IsLoginWindowOpen()
        {
            // Tests the field, not the window itself, so it stays true until CloseLoginWindow or
            // CloseAllWindows runs.
            return _loginWindow != null;
        }

        public void CloseLoginWindow()
        {
            if (_loginWindow != null)
            {
                // The flag is cleared before Close, so the window already sees it as false while
                // it handles its own closing.
                _loginWindow.ProcessClosingEvent = false;
                _loginWindow.Close();
                // Clearing the field makes IsLoginWindowOpen return false and makes later Close
                // calls do nothing.
                _loginWindow = null;
            }
        }

        public void OpenLoginTouchWindow(LoginTouchViewModel viewModel)
        {
            _loginTouchWindow = new Console_Launcher_App.Views.LoginTouchWindow();
            _loginTouchWindow.DataContext = viewModel;
            _loginTouchWindow.Show();
            _loginTouchWindow.Activate();
        }

        public bool IsLoginTouchWindowOpen()
        {
            return _loginTouchWindow != null;
        }

        public void CloseTouchLoginWindow()
        {
            if (_loginTouchWindow != null)
            {
                _loginTouchWindow.ProcessClosingEvent = false;
                _loginTouchWindow.Close();
                _loginTouchWindow = null;
            }
        }

        public void OpenDesignSelectionWindow(DesignSelectionViewModel viewModel)
        {
            _designSelectionWindow = new DesignSelectionWindow();
            _designSelectionWindow.DataContext = viewModel;
            _designSelectionWindow.Show();
            _designSelectionWindow.Activate();


        }

        public bool IsDesignSelectionWindowOpen()
        {
            return _designSelectionWindow != null;
        }

        public void CloseDesignSelectionWindow()
        {
            if (_designSelectionWindow != null)
            {
                _designSelectionWindow.ProcessClosingEvent = false;
                _designSelectionWindow.Close();
                _designSelectionWindow = null;
            }
        }

        /// <summary>
        /// Reads the touch login window's position, so OpenLoginTouchWindow must have been called
        /// first; with that field null this throws NullReferenceException.
        /// </summary>
        public void OpenPinWindow(EnterPinViewModel viewModel)
        {
            _pinWindow = new EnterPinWindow();

            //position the window in the middle of the LoginTouchWindow
            _pinWindow.Top = _loginTouchWindow.Top + 20; 
            // Centres a 232-wide area horizontally: with Left 100 and Width 800 the result is 100
            // + (800 - 232) / 2 = 384.
            _pinWindow.Left = _loginTouchWindow.Left + (_loginTouchWindow.Width - 232) / 2;

            _pinWindow.DataContext = viewModel;
            // ShowDialog blocks until the PIN window closes; the field is set beforehand so
            // ClosePinWindow can close it while the dialog runs.
            _pinWindow.ShowDialog();

        }

        public void ClosePinWindow()
        {
            if (_pinWindow != null)
            {
                // Unlike the other Close methods, ProcessClosingEvent is not touched here.
                _pinWindow.Close();
                _pinWindow = null;
            }
        }

        public void OpenErrorWindow(ErrorViewModel viewModel)
        {
            _errorWindow = new ErrorWindow();
            _errorWindow.DataContext = viewModel;
            _errorWindow.Show();
            _errorWindow.Activate();

        }

        public bool IsErrorWindowOpen()
        {
            return _errorWindow != null;
        }

        public void CloseErrorWindow()
        {
            if (_errorWindow != null)
            {
                _errorWindow.ProcessClosingEvent = false;
                _errorWindow.Close();
                _errorWindow = null;
            }
        }

        public void OpenConnectionErrorWindow(ConnectionErrorViewModel viewModel)
        {
            _connectionErrorWindow = new ConnectionErrorWindow();
            _connectionErrorWindow.DataContext = viewModel;
            _connectionErrorWindow.Show();
            _connectionErrorWindow.Activate();

        }

        public bool IsConnectionErrorWindowOpen()
        {
            return _connectionErrorWindow != null;
        }

        public void CloseConnectionErrorWindow()
        {
            if (_connectionErrorWindow != null)
            {
                _connectionErrorWindow.ProcessClosingEvent = false;
                _connectionErrorWindow.Close();
                _connectionErrorWindow = null;
            }
        }

        /// <summary>
        /// Takes a ConnectionErrorViewModel as its DataContext, the same type the connection error
        /// window uses.
        /// </summary>
        public void OpenSplashScreenWindow(ConnectionErrorViewModel viewModel)
        {
            _splashScreenWindow= new SpalshScreen();
            _splashScreenWindow.DataContext = viewModel;
             _splashScreenWindow.Show();
            _splashScreenWindow.Activate();

        }

        public bool IsSplashScreenWindowOpen()
        {
            return _splashScreenWindow != null;
        }

        public void CloseSplashScreenWindow()
        {
            if (_splashScreenWindow != null)
            {
                _splashScreenWindow.ProcessClosingEvent = false;
                _splashScreenWindow.Close();
                _splashScreenWindow = null;
            }
        }

        public void OpenConfigurationWindow(LoginViewModel viewModel)
        {
        }

        public void CloseConfigurationWindow()
        {
        }

        /// <summary>
        /// Counts only the login, touch login and design selection windows; error, connection
        /// error, splash and PIN windows are not included.
        /// </summary>
        public bool IsAnyNotifiableWindowOpen()
        {
            return IsLoginWindowOpen() || IsLoginTouchWindowOpen() ||IsDesignSelectionWindowOpen();
        }

        /// <summary>
        /// Each Close method skips windows that are not open, so any mix may be open when this
        /// runs; the connection error window is not closed here.
        /// </summary>
        public void CloseAllWindows()
        {
            CloseErrorWindow();
            CloseLoginWindow();
            CloseTouchLoginWindow();
            CloseDesignSelectionWindow();
            ClosePinWindow();
            CloseConfigurationWindow();
            CloseSplashScreenWindow();
        }

        #endregion
    }
}
