// Stand-in for the developer console's attributes: they mark methods and classes as console commands and hold their names, prefixes and descriptions.
using System;

namespace QFSW.QC
{
    // An extra group prefix put before a command's name (see QuantumConsoleProcessor).
    public enum PrefixType
    {
        None,
        Actions
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute()
        {
        }

        public CommandAttribute(string aliasOverride)
        {
            Alias = aliasOverride;
        }

        public string Alias { get; set; }

        public PrefixType Prefix { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class CommandDescriptionAttribute : Attribute
    {
        public CommandDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public sealed class CommandPrefixAttribute : Attribute
    {
        public CommandPrefixAttribute(string prefix)
        {
            Prefix = prefix;
        }

        public string Prefix { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class CommandParameterDescriptionAttribute : Attribute
    {
        public CommandParameterDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
