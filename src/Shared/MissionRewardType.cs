namespace Shared
{
    /// <summary>
    /// What one piece of a mission reward is. Coins and MetalChest amounts are multiples of the
    /// headquarters income and the factory generation; the crates are lootboxes.
    /// </summary>
    public enum MissionRewardType
    {
        Coins,
        Gold,
        MetalChest,
        Diamonds,
        CommonCrate,
        SilverCrate,
        GoldenCrate
    }
}
