/*
 * Makes SimpleIoc the service locator and registers the client and window services, but only
 * outside the designer. It also registers MainViewModel and resolves it at once, so its
 * constructor subscribes to client events and opens the splash screen at startup. Main returns
 * that same registered instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Console_Launcher_App.Services;

namespace Console_Launcher_App.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                // The true flag makes SimpleIoc create each service immediately at registration.
                SimpleIoc.Default.Register<IConsoleLauncherClientService, ConsoleLauncherClientService>(true);
                SimpleIoc.Default.Register<IWindowService, WindowService>(true);
            }
            SimpleIoc.Default.Register<MainViewModel>();

            // make sure the MainViewModel is actually constructed
            ServiceLocator.Current.GetInstance<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public static void Cleanup()
        {

        }
    }
}
