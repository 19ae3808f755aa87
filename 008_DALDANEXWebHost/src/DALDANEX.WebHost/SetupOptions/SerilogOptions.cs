namespace DALDANEX.WebHost.SetupOptions;

/// <summary>
/// Setup options of the serilog logging
/// </summary>
public class SerilogOptions
{
}
