/*
 * Checks the key-value barrels. The file-backed one keeps writes in memory until Commit, and
 * values and keys containing '=' or line breaks come back intact after a reopen. Writing null
 * removes a key, while an empty string is kept. A file with a malformed line loads as empty. Each
 * test instance gets its own file name under the host folder.
 */
using System;
using System.IO;
using DradeTra.Model.Core;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public class StoreTests
    {
        private readonly string path;

        public StoreTests(SuiteFixture fx)
        {
            path = Path.Combine(fx.Host.Folder, Guid.NewGuid().ToString("N") + ".keys");
        }

        [Fact]
        public void Stream_store_escapes_and_survives_a_reopen_after_commit()
        {
            var store = new StreamKeyValueBarrel(path);
            Assert.Null(store.ReadValue("a"));
            // WriteValue takes the value first and the key second.
            store.WriteValue("x=1\ny %", "key=with\nbreak");
            store.WriteValue("plain", "a");
            store.WriteValue("", "empty");
            store.WriteValue("gone", "b");
            store.WriteValue(null, "b");
            // A second barrel on the same path sees nothing before Commit, so nothing has reached
            // the file yet.
            Assert.Null(new StreamKeyValueBarrel(path).ReadValue("a"));

            store.Commit();

            var reopened = new StreamKeyValueBarrel(path);
            Assert.Equal("x=1\ny %", reopened.ReadValue("key=with\nbreak"));
            Assert.Equal("plain", reopened.ReadValue("a"));
            Assert.Null(reopened.ReadValue("b"));
            Assert.Equal("", reopened.ReadValue("empty"));
            // Three keys remain once "b" is removed. The line breaks inside the first key and
            // value do not add lines to the file.
            Assert.Equal(3, File.ReadAllLines(path).Length);
        }

        [Fact]
        public void Malformed_file_leaves_the_stream_store_empty()
        {
            // A single line without '=' makes the whole file ignored, including the valid "a=1".
            File.WriteAllText(path, "a=1\nbroken\n");
            Assert.Null(new StreamKeyValueBarrel(path).ReadValue("a"));
        }

        [Fact]
        public void Memory_store_keeps_values_without_a_file()
        {
            var store = new MemoryKeyValueBarrel();
            Assert.Null(store.ReadValue("a"));
            store.WriteValue("1", "a");
            store.WriteValue("2", "a");
            store.Commit();
            Assert.Equal("2", store.ReadValue("a"));
        }
    }
}
