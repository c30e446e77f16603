/*
 * Static wrappers that each forward to one framework call with no checks added, so null input and
 * out-of-range indexes behave exactly as in the wrapped call. For example, IndexOf on a null
 * string throws NullReferenceException, while the IsNullOrEmpty wrappers accept null.
 */
using System;
using System.IO;

// The one-line call proxies of PelvoNo, each the plain call its callers show.
namespace Support
{
    internal static class SingletonHolder030 { internal static int IndexOf(string str, char ch) => str.IndexOf(ch); }
    internal static class SingletonHolder150 { internal static bool Contains(string str, string value) => str.Contains(value); }
    internal static class SingletonHolder1113 { internal static string Replace(string str, string oldValue, string newValue) => str.Replace(oldValue, newValue); }
    internal static class SharedHolder42 { internal static string Substring(string str, int start, int length) => str.Substring(start, length); }
    internal static class InstanceHolder96 { internal static string Substring(string str, int start) => str.Substring(start); }
    /// <summary>
    /// string.Equals is ordinal and case-sensitive, and two nulls compare equal.
    /// </summary>
    internal static class InstanceHolder117 { internal static bool AreEqual(string a, string b) => string.Equals(a, b); }
    internal static class InstanceHolder028 { internal static bool IsNullOrEmpty(string str) => string.IsNullOrEmpty(str); }
    /// <summary>
    /// The exact negation of the InstanceHolder028 wrapper, so null gives false.
    /// </summary>
    internal static class SingletonHolder1132 { internal static bool HasValue(string str) => !string.IsNullOrEmpty(str); }
    internal static class StaticHolder1363 { internal static int Length(string str) => str.Length; }
    internal static class StaticHolder027 { internal static string Trim(string str) => str.Trim(); }
    internal static class SingletonHolder0062 { internal static string Remove(string str, int start, int count) => str.Remove(start, count); }
    internal static class Anvil { internal static string Remove(string str, int start) => str.Remove(start); }
    internal static class StaticHolder092 { internal static char CharAt(string str, int index) => str[index]; }
    /// <summary>
    /// Visual Basic Mid counts from 1. Mid("abcdef", 2, 3) gives "bcd", while the zero-based
    /// Substring wrapper with the same numbers gives "cde".
    /// </summary>
    internal static class StaticHolder0162 { internal static string Mid(string str, int start, int length) => Microsoft.VisualBasic.Strings.Mid(str, start, length); }
    internal static class CharSearch { internal static int IndexOfAny(string str, char[] anyOf, int start, int count) => str.IndexOfAny(anyOf, start, count); }
    internal static class InstanceHolder07 { internal static string Concat(string a, string b, string c) => string.Concat(a, b, c); }
    internal static class ProfileCell { internal static string Concat(string a, string b) => string.Concat(a, b); }
    /// <summary>
    /// Each call gives a new 32-character hex string without hyphens.
    /// </summary>
    internal static class SingletonHolder60 { internal static string UniqueSuffix() => Guid.NewGuid().ToString("N"); }
    internal static class StaticHolder103 { internal static DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(path); }
    internal static class Anchor { internal static bool DirectoryExists(string path) => Directory.Exists(path); }
    internal static class InstanceHolder14 { internal static bool FileExists(string path) => File.Exists(path); }
    /// <summary>
    /// Only builds the exception; the caller decides whether to throw it.
    /// </summary>
    internal static class InstanceHolder05 { internal static Exception CreateTempFolderException() => new IOException("A temporary folder could not be created."); }
}
