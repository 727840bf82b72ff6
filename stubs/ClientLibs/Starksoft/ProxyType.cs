// Stands in for the Starksoft proxy library's older namespace: the proxy type names BaseData uses.
namespace Starksoft.Net.Proxy
{
    public enum ProxyType
    {
        SOCKS5,
    }
}
