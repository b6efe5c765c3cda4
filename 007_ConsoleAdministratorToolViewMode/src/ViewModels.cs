using GalaSoft.MvvmLight;

// The pages' view models that ViewModelLocator registers; their pages are not part of this tree.
namespace Console_Administrator_Tool.ViewModel
{
    public class MainViewModel : ViewModelBase { }

    public class HardwareViewModel : ViewModelBase { }

    public class SoftwareViewModel : ViewModelBase { }

    public class CmsViewModel : ViewModelBase { }

    public class NetworkViewModel : ViewModelBase { }

    public class ToolsViewModel : ViewModelBase { }

    public class PowerViewModel : ViewModelBase { }

    public class AboutViewModel : ViewModelBase { }

    public class EnterPinViewModel : ViewModelBase { }
}
