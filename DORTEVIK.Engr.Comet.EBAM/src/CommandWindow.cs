/*
 * Declares a three-state outcome and a parameterless callback type that returns one.
 */
namespace DORTEVIK.Engr.Comet
{
    public enum ActionResponse
    {
        Wait,
        OK,
        Fail
    }
    public delegate ActionResponse DownloadAction();
}
