/*
 * Declares the progress-bar operations, valued 0 to 11, and the three bar styles, valued 0 to 2,
 * as two enums.
 */
namespace MomentumIPC
{
    public enum ProgressBarEventType
    {
        Show, // 0
        Hide, // 1
        Step, // 2
        Finished, // 3
        Reset, // 4
        SetMax, // 5
        SetStep, // 6
        SetVal, // 7
        SetMsg, // 8
        SetStyle, // 9
        ShowMsg, // 10
        HideMsg // 11
    }

    public enum ProgressBarStyleType
    {
        Blocks, // 0
        Continuous, // 1
        Marquee // 2
    }
}
