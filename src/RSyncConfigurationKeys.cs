/*
 * Names stored configurations; RSyncConfigurations uses each member's name as its string key.
 */
namespace MelneVel
{
    public enum RSyncConfigurationKeys
    {
        Synchronizer
    }
}
