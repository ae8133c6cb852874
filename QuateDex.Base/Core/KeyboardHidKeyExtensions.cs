using System.Collections.Generic;
using System.Text;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Display names of keyboard keys and which of them can be assigned.
    /// </summary>
    public static class KeyboardHidKeyExtensions
    {
        private static readonly Dictionary<KeyboardHidKey, string> symbolNames = new Dictionary<KeyboardHidKey, string>
        {
            [KeyboardHidKey.D1] = "1",
            [KeyboardHidKey.D2] = "2",
            [KeyboardHidKey.D3] = "3",
            [KeyboardHidKey.D4] = "4",
            [KeyboardHidKey.D5] = "5",
            [KeyboardHidKey.D6] = "6",
            [KeyboardHidKey.D7] = "7",
            [KeyboardHidKey.D8] = "8",
            [KeyboardHidKey.D9] = "9",
            [KeyboardHidKey.D0] = "0",
            [KeyboardHidKey.Minus] = "-",
            [KeyboardHidKey.Plus] = "+",
            [KeyboardHidKey.LeftBrace] = "[",
            [KeyboardHidKey.RightBrace] = "]",
            [KeyboardHidKey.Tilde] = "~",
        };

        /// <summary>
        /// False for None and the HID error codes (Roll Over, Post Fail, Undefined), which are no
        /// keys to press.
        /// </summary>
        public static bool IsEnabled(this KeyboardHidKey key)
        {
            return key > KeyboardHidKey.Undefined;
        }

        /// <summary>
        /// The label of the key: its symbol, or its member name split into words ("Page Up").
        /// </summary>
        public static string GetName(this KeyboardHidKey key)
        {
            if (symbolNames.TryGetValue(key, out var symbol))
            {
                return symbol;
            }

            var name = key.ToString();
            var result = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                {
                    result.Append(' ');
                }
                result.Append(name[i]);
            }
            return result.ToString();
        }
    }
}
