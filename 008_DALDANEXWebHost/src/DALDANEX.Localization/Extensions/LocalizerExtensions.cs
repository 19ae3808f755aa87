using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;

namespace DALDANEX.Localization.Extensions;

public static class LocalizerExtensions
{
    /// <summary>
    /// Registers the shared string localizer of the resources named after the enumeration
    /// </summary>
    public static IServiceCollection WithLocalizer<TLocalizeEnum>(this IServiceCollection services) where TLocalizeEnum : Enum
    {
        services.AddLocalization();
        services.TryAddSingleton<IStringLocalizer>(provider => provider.GetRequiredService<IStringLocalizerFactory>().Create(typeof(TLocalizeEnum)));

        return services;
    }
}
