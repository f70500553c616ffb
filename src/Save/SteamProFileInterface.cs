namespace Save {
    /// <summary>
    /// Steam builds keep their saves in the same folder as other desktop builds, where the Steam
    /// Cloud picks them up.
    /// </summary>
    internal class SteamProFileInterface : WindowsProFileInterface {
    }
}
