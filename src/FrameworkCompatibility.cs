/*
 * Gives net48 the startup settings and the string and argument-check members that callers use.
 * Replace and Contains take a StringComparison, and ThrowIfNull is written as a static extension
 * member on ArgumentNullException.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace SoltaTia.Warehouse;

/// <summary>
/// Members that the code calls and that .NET 6+ has, written once for net48.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

internal static class FrameworkCompatibility
{
    /// <summary>
    /// Scans left to right and replaces matches that do not overlap, so replacing "aa" with "b" in
    /// "aaa" gives "ba". A null newValue appends nothing, so matches are removed.
    /// </summary>
    public static string Replace(this string value, string oldValue, string? newValue, StringComparison comparison)
    {
        var result = new StringBuilder();
        var start = 0;
        int index;
        while ((index = value.IndexOf(oldValue, start, comparison)) >= 0)
        {
            result.Append(value, start, index - start).Append(newValue);
            start = index + oldValue.Length;
        }

        return result.Append(value, start, value.Length - start).ToString();
    }

    public static bool Contains(this string value, string part, StringComparison comparison)
    {
        return value.IndexOf(part, comparison) >= 0;
    }

    extension(ArgumentNullException)
    {
        // CallerArgumentExpression fills paramName with the caller's argument text, so
        // ThrowIfNull(request) reports "request".
        public static void ThrowIfNull(object? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
        {
            if (argument is null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
