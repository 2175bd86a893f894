namespace Shared.ProxyClient.XML
{
    /// <summary>
    /// A host browser that resolves the proxy for an address (the browser control hands itself to
    /// ProxySettings.BrowserProxy). A null or empty answer leaves the choice to the own settings.
    /// </summary>
    public interface IBrowserProxy
    {
        string GetProxyForURLFromBrowser(string strUrl);
    }
}
