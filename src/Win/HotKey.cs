namespace SuperMag.Win
{
    /// <summary>
    /// ids of the registered hot keys
    /// </summary>
    public enum HotKey
    {
        Hide = 1
    }
}
