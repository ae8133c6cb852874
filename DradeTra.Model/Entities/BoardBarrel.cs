/*
 * Keeps per-board settings in a key-value store, keyed by the board's body position and a setting
 * name, so each position holds its own peripheral id. The path constructor wraps a
 * StreamKeyValueBarrel around that path, and Commit simply forwards to the store's Commit.
 */
using DradeTra.Model.Core;
using QuateDex.Base.Tools;

namespace DradeTra.Model.Entities
{
    internal sealed class BoardBarrel
    {
        readonly IKeyValueBarrel keyValueBarrel;
        private static readonly string peripheralKey = "Peripheral";
        
        public string ReadPeripheralId(BoardBodyPosition position)
        {
            return ReadBoardValue(position, peripheralKey);
        }
        public void WritePeripheralId(string guid, BoardBodyPosition position)
        {
            WriteBoardValue(guid, position, peripheralKey);
        }
        public BoardBarrel(IKeyValueBarrel keyValueBarrel)
        {
            this.keyValueBarrel = keyValueBarrel;
        }
        public BoardBarrel(string path) : this(new StreamKeyValueBarrel(path))
        {
            
        }
        public void Commit()
        {
            keyValueBarrel.Commit();
        }
        private string ReadBoardValue(BoardBodyPosition position, string key)
        {
            // The key is the position's string form, a dot, then the setting name; ReadBoardValue
            // and WriteBoardValue build it identically, so a value written for a position is found
            // again under the same key.
            var fullKey = $"{position}.{key}";
            return keyValueBarrel.ReadValue(fullKey);
        }
        private void WriteBoardValue(string value, BoardBodyPosition position, string key)
        {
            var fullKey = $"{position}.{key}";
            keyValueBarrel.WriteValue(value, fullKey);
        }
    }

}
