/*
 * Persists string key-value pairs in a text file with one key=value line per pair, both parts
 * percent-escaped with Uri escaping. The constructor loads the file into an in-memory dictionary
 * if the file exists. ReadValue and WriteValue touch only that dictionary, and Commit rewrites the
 * whole file from it. Nothing reaches disk until Commit is called.
 */
using QuateDex.Base.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace DradeTra.Model.Core
{
    public class StreamKeyValueBarrel : IKeyValueBarrel
    {
        static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly string path;
        private readonly Dictionary<string, string> pairs = new Dictionary<string, string>();

        public StreamKeyValueBarrel(string path)
        {
            this.path = path;
            logger.Info($"Key value inited with file {path}");
            if (File.Exists(path))
            {
                using (var reader = new StreamReader(path))
                {
                    try
                    {
                        Read(reader);
                    }
                    catch (Exception e)
                    {
                        logger.Error($"Lost of user data because of {e.Message}");
                        // A malformed line discards every pair read so far, so the store starts
                        // empty rather than half-loaded.
                        pairs.Clear();
                    }
                }
            }
        }

        private void Read(StreamReader reader)
        {
            string row;
            while ((row = reader.ReadLine()) != null)
            {
                var splitIndex = row.IndexOf('=');
                // Rejects lines without '=' or with an empty key; an empty value is kept. The first
                // '=' splits, so escaping keeps literal '=' out of keys.
                if (splitIndex <= 0)
                    throw new FormatException("Expected '=' separated lines, received " + row);

                var key = row.Substring(0, splitIndex);
                // Everything after the first '=' is the value, so a line a=b=c gives key a and
                // value b=c.
                var value = row.Substring(splitIndex + 1, row.Length - splitIndex - 1);
                // A key repeated later in the file overwrites the earlier value.
                pairs[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
        }

        private void Write(StreamWriter writer)
        {
            foreach (var pair in pairs)
            {
                // A pair set to null is skipped, so writing null and committing drops the key from
                // the file, and a reload then reads it as missing.
                if (pair.Value == null) continue;
                var key = Uri.EscapeDataString(pair.Key);
                var val = Uri.EscapeDataString(pair.Value);

                var row = $"{key}={val}";
                writer.Write(row);
                writer.WriteLine();
            }
        }


        public string ReadValue(string key)
        {
            // A missing key returns null.
            pairs.TryGetValue(key, out var value);
            return value;
        }

        public void WriteValue(string value, string key)
        {
            pairs[key] = value;
        }

        public void Commit()
        {
            // StreamWriter(path) creates or truncates the file, so afterwards it holds exactly the
            // current non-null pairs.
            using (var writer = new StreamWriter(path))
            {
                Write(writer);
            }
        }
    }
}
