using System;
using System.ComponentModel;
using System.Resources;

namespace UiPath.Integration.OfficeExtensions.Utils;

/// <summary>
/// Variate of the <see cref="DescriptionAttribute"/> that lets you localize Enum descriptions
/// in the "Assets\Resources\Resources.resx" file. Add: "Enum_[resource key]"
/// following the the Enum naming convension then use this attribute as shown below.
/// </summary>
/// <example>
/// public enum OfficeRegistryBitness
///   {
///       [LocalizedDescription("x86", typeof(Resources))]
///       x86,
///
///       [LocalizedDescription("x64", typeof(Resources))]
///       x64
///   }
///
/// // Add to Resources.resx, with the values of x86 and x64
/// {
///   "Enum_x86",""
///   "Enum_x64",""
/// }
/// </example>
/// <remarks>
/// Note: Cannot access the Enum list descriptions of internal types.
/// </remarks>
public class LocalizedDescriptionAttribute : DescriptionAttribute
{
    private readonly string _resourceKey;
    private readonly ResourceManager _resource;

    public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
    {
        // A new ResourceManager is built for each attribute instance, and lookups use the current
        // UI culture.
        _resource = new ResourceManager(resourceType);
        _resourceKey = resourceKey;
    }

    /// <summary>
    /// Read only property: The localized description of the Enum value.
    /// </summary>
    /// <remarks>If the resource is not found it returns "[[resource key]]"</remarks>
    public override string Description => GetEnumDescription();

    /// <summary>
    /// Looked up on every read of Description, so the text follows the UI culture at the time of
    /// the read.
    /// </summary>
    private string GetEnumDescription()
    {
        // The resource key gets an "Enum_" prefix, so "x64" reads the "Enum_x64" resource.
        var description = _resource.GetString($"Enum_{_resourceKey}");
        // A missing or empty entry is shown in double brackets, e.g. "[[x64]]", so gaps show up in
        // the UI.
        return string.IsNullOrEmpty(description) ? $"[[{_resourceKey}]]" : description;
    }
}
