/*
 * Reads and writes the two triggers of any IKeyTriggerLink by position or by role. Index 0 or
 * Primary maps to PrimaryTrigger, and 1 or Secondary maps to SecondaryTrigger. Any other value
 * throws IndexOutOfRangeException.
 */
using System;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public static class KeyTriggerLinkExtensions
    {
        public static KeyTrigger GetKeyTrigger(this IKeyTriggerLink link, int index)
        {
            switch (index)
            {
                case 0:
                    return link.PrimaryTrigger;
                case 1:
                    return link.SecondaryTrigger;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Takes the link by ref so that, for a struct such as InputAxisLink, the caller's variable
        /// itself changes rather than a boxed or local copy.
        /// </summary>
        public static void SetKeyTrigger<T>(ref T link, KeyTrigger keyTrigger, int index)
            where T : IKeyTriggerLink
        {
            switch (index)
            {
                case 0:
                    link.PrimaryTrigger = keyTrigger;
                    break;
                case 1:
                    link.SecondaryTrigger = keyTrigger;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// A KeyTriggerRole cast from a number other than 0 or 1 falls to the default case and
        /// throws.
        /// </summary>
        public static KeyTrigger GetKeyTrigger(this IKeyTriggerLink link, KeyTriggerRole role)
        {
            switch (role)
            {
                case KeyTriggerRole.Primary:
                    return link.PrimaryTrigger;
                case KeyTriggerRole.Secondary:
                    return link.SecondaryTrigger;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Follows the same ref rule as the index overload; role values equal the indices, so both
        /// overloads agree.
        /// </summary>
        public static void SetKeyTrigger<T>(ref T link, KeyTrigger keyTrigger, KeyTriggerRole role)
            where T : IKeyTriggerLink
        {
            switch (role)
            {
                case KeyTriggerRole.Primary:
                    link.PrimaryTrigger = keyTrigger;
                    break;
                case KeyTriggerRole.Secondary:
                    link.SecondaryTrigger = keyTrigger;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
