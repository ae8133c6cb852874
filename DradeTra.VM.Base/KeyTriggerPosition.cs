/*
 * Wraps a KeyTriggerRole in an immutable object with a display name. Primary and Secondary map to
 * English labels, and any other role gets an empty string.
 */
namespace DradeTra.VM.Base
{
    using QuateDex.Base.BoardSetup;

    public sealed class KeyTriggerPosition
    {
        public KeyTriggerRole Identifier { get; }

        public string Name
        {
            get
            {
                switch (Identifier)
                {
                    case KeyTriggerRole.Primary:
                        return "Primary";
                    case KeyTriggerRole.Secondary:
                        return "Secondary";
                    default:
                        return string.Empty;
                }
            }
        }

        public KeyTriggerPosition(KeyTriggerRole identifier)
        {
            Identifier = identifier;
        }
    }
}
