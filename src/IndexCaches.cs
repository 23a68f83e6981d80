/*
 * Holds two shared static string-to-int dictionaries; without initializers each is null until
 * assigned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

internal class IndexCaches
{
    internal static Dictionary<string, int> First;
    internal static Dictionary<string, int> Second;
}
