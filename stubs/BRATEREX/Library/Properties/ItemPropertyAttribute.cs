// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
using System;

namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Marks whether a property of a document line is an item property ([ItemProperty(false)]).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ItemPropertyAttribute : Attribute
    {
        public ItemPropertyAttribute(bool isItemProperty)
        {
            IsItemProperty = isItemProperty;
        }

        public bool IsItemProperty { get; }
    }
}
