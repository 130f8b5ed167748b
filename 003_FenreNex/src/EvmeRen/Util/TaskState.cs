/*
 * Lists the four states a task can be in.
 */
namespace EvmeRen.Util
{
    public enum TaskState
    {
        Pending,
        Processing,
        Finished,
        Canceled
    }
}
