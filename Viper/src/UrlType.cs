namespace Viper
{
    /// <summary>
    /// How a server url was handed out, as logged by LoadBalancer.GetNextUrl.
    /// </summary>
    public enum UrlType
    {
        NORMAL,
        HARDWIRED
    }
}
