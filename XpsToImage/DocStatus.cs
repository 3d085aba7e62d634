/*
 * Lists the processing states a document can have; Completed is zero.
 */
namespace XpsToImage
{
    public enum DocStatus : int
    {
        Completed,
        Waiting,
        InProcess,
        Error,
        Stopped,
    };
}
