using System;

namespace DALDANEX.DependencyInjection.Attributes
{
    /// <summary>
    /// Marks a property of a BaseDiService whose service is resolved lazily through the LazyResolverRepository
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResolveLazyAttribute : Attribute
    {
    }
}
