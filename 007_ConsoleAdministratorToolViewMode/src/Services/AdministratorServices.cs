/*
 * The administrator tool's services as its ViewModelLocator registers them. The rest of the tool
 * (its views and the members these services offer them) is not part of this tree; nothing here
 * calls a member, so the types hold none.
 */
namespace Console_Administrator_Tool.Services
{
    public interface ITiproService
    {
    }

    public class TiproService : ITiproService
    {
    }

    public interface IWindowService
    {
    }

    public class WindowService : IWindowService
    {
    }

    public interface IAdministratorClientService
    {
    }

    public class AdministratorClientService : IAdministratorClientService
    {
    }
}
