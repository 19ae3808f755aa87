namespace DALDANEX.TarManager;

/// <summary>
/// Builds a tar.gz archive.
/// </summary>
public interface ITarManager
{
    // TODO(area F): members (see the callers)
}
