/*
 * Holds a product's name, version, link and update time, all fixed by the constructor and passed
 * through as given without checks.
 */
using System;

namespace DradeTra.Model.Entities
{
    public sealed class BoardProduct
    {
        public string Name { get; }
        public string Version { get; }
        public string Link { get; }
        public DateTime UpdatedAt { get; }

        public BoardProduct(string name, string version, string link, DateTime updatedAt)
        {
            Name = name;
            Version = version;
            Link = link;
            UpdatedAt = updatedAt;
        }
    }
}
