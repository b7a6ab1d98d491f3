// Stand-in for the AvalancheX framework (not available): the display-name attribute that names a resource text,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System;

namespace AvalancheX.Resources.DataAnnotations
{
    /// <summary>The property's display name is the resource <see cref="Name"/> of the resource class <see cref="ResourceType"/>.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DisplayAttribute : Attribute
    {
        public Type ResourceType { get; set; }
        public string Name { get; set; }
    }
}
