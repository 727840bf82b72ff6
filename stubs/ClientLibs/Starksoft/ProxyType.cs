// Stands in for the Starksoft proxy library's older namespace, which BaseData names in a using;
// BaseData's own ProxyType answers the proxy type names it uses.
namespace Starksoft.Net.Proxy
{
    public enum ProxyType
    {
    }
}
