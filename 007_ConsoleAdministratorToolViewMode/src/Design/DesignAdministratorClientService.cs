using Console_Administrator_Tool.Services;

namespace Console_Administrator_Tool.Design
{
    // The client service the designer gets in place of the live one.
    public class DesignAdministratorClientService : IAdministratorClientService
    {
    }
}
