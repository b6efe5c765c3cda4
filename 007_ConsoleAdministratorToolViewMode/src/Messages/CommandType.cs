namespace Console_Administrator_Tool.ViewModel.Messages
{
    // The commands a submitted password is for; none is named in this part of the tool.
    public enum CommandType
    {
    }
}
