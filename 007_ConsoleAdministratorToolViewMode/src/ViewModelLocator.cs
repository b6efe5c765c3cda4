/*
 * Makes SimpleIoc the service locator and registers the services and view models in it. Each view
 * model is exposed as a property that resolves it from the container. In design mode,
 * DesignAdministratorClientService replaces AdministratorClientService, while the other two
 * services are the same in both branches.
 */
using CommonServiceLocator;
using Console_Administrator_Tool.Design;
using Console_Administrator_Tool.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace Console_Administrator_Tool.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // This must run before any property is read, because every getter goes through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            if (ViewModelBase.IsInDesignModeStatic)
            {
                // Passing true builds the instance at registration time rather than on first
                // request.
                SimpleIoc.Default.Register<ITiproService, TiproService>(true);
                SimpleIoc.Default.Register<IWindowService, WindowService>(true);
                SimpleIoc.Default.Register<IAdministratorClientService, DesignAdministratorClientService>(true);
            }
            else
            {
                SimpleIoc.Default.Register<ITiproService, TiproService>(true);
                SimpleIoc.Default.Register<IWindowService, WindowService>(true);
                SimpleIoc.Default.Register<IAdministratorClientService, AdministratorClientService>(true);
            }

            // Registered without eager creation: SimpleIoc builds each view model on first request
            // and fills its constructor dependencies from the services above.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<HardwareViewModel>();
            SimpleIoc.Default.Register<SoftwareViewModel>();
            SimpleIoc.Default.Register<CmsViewModel>();
            SimpleIoc.Default.Register<NetworkViewModel>();
            SimpleIoc.Default.Register<ToolsViewModel>();
            SimpleIoc.Default.Register<PowerViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
            SimpleIoc.Default.Register<EnterPinViewModel>();
        }

        /// <summary>
        /// GetInstance without a key returns the same cached instance on every call, so all
        /// bindings share one view model per type.
        /// </summary>
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public HardwareViewModel Hardware => ServiceLocator.Current.GetInstance<HardwareViewModel>();
        public SoftwareViewModel Software => ServiceLocator.Current.GetInstance<SoftwareViewModel>();
        public CmsViewModel Cms => ServiceLocator.Current.GetInstance<CmsViewModel>();
        public NetworkViewModel Network => ServiceLocator.Current.GetInstance<NetworkViewModel>();
        public PowerViewModel Power => ServiceLocator.Current.GetInstance<PowerViewModel>();
        public ToolsViewModel Tools => ServiceLocator.Current.GetInstance<ToolsViewModel>();
        public AboutViewModel About => ServiceLocator.Current.GetInstance<AboutViewModel>();
        public EnterPinViewModel EnterPin => ServiceLocator.Current.GetInstance<EnterPinViewModel>();

        public static void Cleanup()
        {
        }
    }
}
