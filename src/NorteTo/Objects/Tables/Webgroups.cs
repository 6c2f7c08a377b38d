/*
 * Ties the base table behaviour to the webgroups table without adding any of its own.
 */
using NorteTo.Interfaces;

namespace NorteTo.Objects.Tables
{
    public class Webgroups : Table
    {
        public Webgroups(Shop shop, IFeedbackHandler FeedbackHandler)
            : base(shop, "webgroups", FeedbackHandler)
        {

        }
    }
}
