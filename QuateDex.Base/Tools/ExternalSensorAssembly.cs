/*
 * Two-way mapping between board slot indexes and sensor tags, kept as a pair of dictionaries that
 * mirror each other. The constructor takes the index-to-tag map as given and derives the reverse
 * map. Pair, RemoveTag and RemoveIndex update both maps, so each index has at most one tag and
 * each tag at most one index. Find methods throw KeyNotFoundException on a miss, while TryFind
 * methods return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Core;

namespace QuateDex.Base.Tools
{
    public class ExternalSensorAssembly: IEquatable<ExternalSensorAssembly>
    {
        Dictionary<int, int> tagsToIndexes; 
        Dictionary<int, int> indexesToTags;

        public IEnumerable<int> Tags => tagsToIndexes.Keys;
        public IEnumerable<int> Indexes => indexesToTags.Keys;
        /// <summary>
        /// Lazy: enumeration throws KeyNotFoundException for a tag missing from
        /// ExternalSensor.RegisteredSensors.
        /// </summary>
        public IEnumerable<ExternalSensor> Sensors => tagsToIndexes.Keys.Select(ExternalSensor.RegisteredSensor);

        public static IEnumerable<ExternalSensor> PossibleSensors => ExternalSensor.RegisteredSensors.Values;

        public int FindTag(int index)
        {
            return indexesToTags[index];
        }

        public int? TryFindTag(int index)
        {

            return indexesToTags.ContainsKey(index) ? (int?)indexesToTags[index] : null;
        }

        public ExternalSensor TryFindSensor(int index)
        {
            var tag = TryFindTag(index);

            // Null only when the slot has no tag; a tag absent from the registry still throws.
            return tag.HasValue ? ExternalSensor.RegisteredSensor(tag.Value) : null;
        }


        public int FindIndex(int tag)
        {
            return tagsToIndexes[tag];
        }

        public int FindIndex(ExternalSensor sensor)
        {
            return tagsToIndexes[sensor.Tag];
        }

        public int? TryFindIndex(int tag)
        {
            return tagsToIndexes.ContainsKey(tag) ? (int?)tagsToIndexes[tag] : null;
        }

        public void RemoveTag(int tag)
        {
            if (!tagsToIndexes.ContainsKey(tag)) return;
            
            var index = tagsToIndexes[tag];

            indexesToTags.Remove(index);

            tagsToIndexes.Remove(tag);
        }

        public void RemoveIndex(int index)
        { 
            if (!indexesToTags.ContainsKey(index)) return;
            
            var tag = indexesToTags[index];

            indexesToTags.Remove(index);

            tagsToIndexes.Remove(tag);

        }

        /// <summary>
        /// Clearing the old pairings of both the index and the tag first keeps the maps one-to-one.
        /// With 0→8 and 1→9, Pair(0, 9) removes 0→8, then 1→9, and leaves only 0→9.
        /// </summary>
        public void Pair(int index, int tag)
        {
            this.RemoveIndex(index);
            this.RemoveTag(tag);

            this.indexesToTags[index] = tag;
            this.tagsToIndexes[tag] = index;
        }

        public ExternalSensorAssembly(Dictionary<int, int> indexesToTags)
        {
            // The caller's dictionary is kept by reference, not copied, so this object and the
            // caller share it; two indexes with the same tag make ToDictionary throw
            // ArgumentException.
            this.indexesToTags = indexesToTags;
            this.tagsToIndexes = indexesToTags.ToDictionary(g => g.Value, g => g.Key);
        }

        public bool Equals(ExternalSensorAssembly other)
        {
            // Compares the pairs whatever order the dictionaries enumerate them in; the tag map
            // mirrors the index map, so comparing the index maps is enough. Null is never equal.
            return other != null && indexesToTags.Count == other.indexesToTags.Count && !indexesToTags.Except(other.indexesToTags).Any();
        }
    }
}
