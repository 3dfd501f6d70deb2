/*
 * Two upstream address families; by declaration order, IPv4 is 0 and IPv6 is 1.
 */
namespace DraraRel.Configuration.Enums
{
    public enum UpstreamAddressFamily
    {
        IPv4,
        IPv6,
    }
}
