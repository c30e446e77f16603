/*
 * Four event kinds; with default numbering Info is zero and Success is three.
 */
namespace MomentumViewer
{
    public enum EventTypeIconFlags
    {
        Info,
        Warning,
        Error,
        Success
    }
}
