/*
 * Contract for a receiver of Feedback reports that also answers a yes/no Abort query.
 */
using NorteTo.Helpers;

namespace NorteTo.Interfaces
{
    public interface IFeedbackHandler
    {
        void Update(Feedback feedback);
        bool Abort();
    }
}
