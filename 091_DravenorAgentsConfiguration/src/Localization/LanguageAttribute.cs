using System;

namespace Dravenor.Agents.Configuration
{
    #region LanguageAttribute class

    /// <summary>
    /// Tags an enum member with the name of its localized text (one of the LanguageConstants).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LanguageAttribute : Attribute
    {
        public LanguageAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    #endregion LanguageAttribute class
}
