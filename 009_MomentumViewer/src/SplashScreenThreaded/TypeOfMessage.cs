/*
 * Four message kinds; Success is zero here, unlike in EventTypeIconFlags.
 */
namespace SplashScreenThreaded
{
    public enum TypeOfMessage
    {
        Success,
        Warning,
        Error,
        Question
    }
}
