/*
 * Decodes UTF-16 byte buffers into strings, stripping NUL padding from both ends.
 */
namespace QuateDex.BLE.Winapi
{
    internal static class Win32
    {
        public static string GetString(byte[] bytes)
        {
            string str = System.Text.Encoding.Unicode.GetString(bytes);
            return str.Trim('\0');
        }
    }
}
