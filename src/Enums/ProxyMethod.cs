/*
 * Proxy methods; settings bind them by member name, such as "Loopback".
 */
namespace DraraRel.Configuration.Enums
{
    public enum ProxyMethod
    {
        Loopback,
        Transparent,
    }
}
