using System;
using System.Collections.Generic;
using System.Linq;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// One of the rival cities; the fixed instances are the only ones, so they can key
    /// dictionaries by reference.
    /// </summary>
    public sealed class Rival
    {
        public static readonly Rival Rome = new Rival("Rome");
        public static readonly Rival Milan = new Rival("Milan");
        public static readonly Rival Florence = new Rival("Florence");
        public static readonly Rival Genoa = new Rival("Genoa");
        private static readonly List<Rival> All = new List<Rival> { Rome, Milan, Florence, Genoa };

        private Rival(string name) { Name = name; }

        public string Name { get; }

        public static Rival GetRival(string name) =>
            All.FirstOrDefault(x => x.Name == name) ?? throw new ArgumentException($"No rival named {name}");

        public override string ToString() => Name;
    }
}
