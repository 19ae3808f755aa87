namespace DALDANEX.DependencyInjection.Attributes;

/// <summary>
/// A description of an enumeration value, looked up in the resource class <typeparamref name="TResource"/>.
/// </summary>
/// <typeparam name="TResource">The strongly typed resource class holding the texts</typeparam>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizedDescriptionAttribute<TResource> : Attribute
{
    // TODO(area A): resource lookup
    public string Description => throw new NotImplementedException();

    public string Translation(string key) => throw new NotImplementedException();
}
