using System;

namespace Shared.Logic
{
    /// <summary>
    /// The one-time shop offers, as flags so a player's seen or used offers fit in one value.
    /// </summary>
    [Flags]
    public enum Offer
    {
        None = 0,
        StarterBundle = 1
    }
}
