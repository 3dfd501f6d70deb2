/*
 * Its only member, Disabled, is 0 and so also the default value.
 */
namespace DraraRel.Configuration.Enums
{
    public enum VpnSettingsStateMode
    {
        Disabled,
    }
}
