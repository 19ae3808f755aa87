/*
 * Picks a neutral culture from the request's Accept-Language header and sets it as the current
 * thread's culture and UI culture before passing the request on; unrecognized languages leave the
 * thread culture unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Primitives;

namespace DALDANEX.WebHost.Middleware
{
    internal class LocalizationMiddleware
    {
        #region Private members

        private readonly RequestDelegate _next;

        #endregion

        #region Constructors

        public LocalizationMiddleware(RequestDelegate next) => _next = next;

        #endregion

        #region Methods
        
        public async Task InvokeAsync(HttpContext context)
        {
            StringValues userLanguages = context.Request.Headers["Accept-Language"];
            // Takes the first tag before any ';' or ',', so "fr-CH,fr;q=0.9" gives "fr-CH";
            // quality weights are ignored rather than ranked.
            string providedCulture = userLanguages.ToString().Split(';').FirstOrDefault()?.Split(',').FirstOrDefault();
            // A missing header yields an empty string here, so it falls back to "en".
            if (string.IsNullOrEmpty(providedCulture)) providedCulture = "en";
            // Keeps only the language part, turning "fr-CH" into "fr".
            providedCulture = providedCulture.Split('-').FirstOrDefault();
            if (!string.IsNullOrEmpty(providedCulture) && DoesCultureExist(providedCulture))
            {
                CultureInfo cultureInfo = new CultureInfo(providedCulture);
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }

            await _next(context);
        }

        private static bool DoesCultureExist(string cultureName)
        {
            // Scans every known culture on each call, matching names case-insensitively.
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                              .Any(culture => string.Equals(culture.Name, cultureName, StringComparison.CurrentCultureIgnoreCase));
        }

        #endregion
    }
}
