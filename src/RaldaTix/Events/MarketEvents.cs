/*
 * Public static delegates that Market invokes; one assignment with = drops every listener already
 * attached.
 */
using System;

namespace RaldaTix.Events
{
    /// <summary>
    /// Raised by Market.
    /// </summary>
    public static class MarketEvents
    {
        public static Action ProductsFetched;
        public static Action InventoryFetched;
        public static Action ProductPurchased;
    }
}
