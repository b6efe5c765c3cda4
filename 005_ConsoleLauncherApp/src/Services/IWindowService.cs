/*
 * Window operations the view models use, grouped per window kind as open, is-open query and close,
 * plus a query over the notifiable windows and a close-all.
 */
using GalaSoft.MvvmLight.Views;

using Console_Launcher_App.ViewModel;

namespace Console_Launcher_App.Services
{
    /// <summary>
    /// Opens and closes new windows.
    /// </summary>
    public interface IWindowService
    {
        void OpenLoginWindow(LoginViewModel viewModel);
        bool IsLoginWindowOpen();
        void CloseLoginWindow();
        void OpenLoginTouchWindow(LoginTouchViewModel viewModel);
        bool IsLoginTouchWindowOpen();
        void CloseTouchLoginWindow();
        void OpenDesignSelectionWindow(DesignSelectionViewModel viewModel);
        bool IsDesignSelectionWindowOpen();
        void CloseDesignSelectionWindow();
        void OpenConfigurationWindow(LoginViewModel viewModel);
        void CloseConfigurationWindow();
        void OpenErrorWindow(ErrorViewModel viewModel);
        bool IsErrorWindowOpen();
        void CloseErrorWindow();
        void OpenConnectionErrorWindow(ConnectionErrorViewModel viewModel);
        bool IsConnectionErrorWindowOpen();
        void CloseConnectionErrorWindow();
        void OpenSplashScreenWindow(ConnectionErrorViewModel viewModel);
        bool IsSplashScreenWindowOpen();
        void CloseSplashScreenWindow();
        /// <summary>
        /// Has no is-open query; in WindowService the PIN window is modal and needs the touch login
        /// window open.
        /// </summary>
        void OpenPinWindow(EnterPinViewModel viewModel);
        void ClosePinWindow();
        /// <summary>
        /// In WindowService, true while a login, touch login or design selection window is open.
        /// </summary>
        bool IsAnyNotifiableWindowOpen();
        void CloseAllWindows();

    }
}
