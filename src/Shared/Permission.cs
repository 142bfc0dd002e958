namespace Shared
{
    /// <summary>
    /// Something the player has allowed or refused the game to do.
    /// </summary>
    public enum Permission
    {
        PushNotifications
    }
}
