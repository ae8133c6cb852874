/*
 * Trigger positions whose values, 0 and 1, equal the indexes KeyTriggerLinkExtensions accepts.
 */
namespace QuateDex.Base.BoardSetup
{
    public enum KeyTriggerRole
    {
        Primary = 0,
        Secondary = 1
    }
}
