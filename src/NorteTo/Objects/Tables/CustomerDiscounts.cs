/*
 * Binds the customerdiscounts table to a shop, with cboid as its IDField.
 */
using NorteTo.Interfaces;

namespace NorteTo.Objects.Tables
{
    public class CustomerDiscounts : Table
    {
        public CustomerDiscounts(Shop shop, IFeedbackHandler FeedbackHandler)
            : base(shop, "customerdiscounts", FeedbackHandler)
        {
            IDField = "cboid";
        }
    }
}
