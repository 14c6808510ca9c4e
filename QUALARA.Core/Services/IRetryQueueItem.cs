/*
 * Declares an internal item with a single Execute step.
 */
namespace QUALARA.Core.Services
{
    internal interface IRetryQueueItem
    {
        void Execute();

    }
}
