/*
 * Adds a null-or-empty check for List<T> and converts ActionType values to their underlying int.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Models;
using System.Collections.Generic;

public static class Extensions
{
    public static bool IsNullOrEmpty<T>(this List<T> l)
    {
        return l == null || l.Count == 0;
    }

    public static int ToInt32(this ActionType a)
    {
        return (int)a;
    }
}
