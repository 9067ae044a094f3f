namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// State of a media job as reported in Progress_EventData.taskstate.
    /// </summary>
    public enum Taskstate
    {
        TASK_PROCESS,
        TASK_FINISH,
        TASK_ERROR
    }
}
