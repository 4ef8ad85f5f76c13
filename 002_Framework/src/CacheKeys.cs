/*
 * Declares one shared static map from string keys to integers; it starts null because it has no
 * initializer.
 */
using System;
using System.Collections.Generic;

internal class CacheKeys
{
    internal static Dictionary<string, Int32> entries;
}
