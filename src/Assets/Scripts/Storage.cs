/*
 * Thin static wrappers that pass text reads, writes, existence checks and deletes straight to
 * System.IO.File, with the same paths and exceptions.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public static class Storage
{
    public static Dictionary<string, string> emulatedStorage = new Dictionary<string, string>();

    public static void WriteAllText(string path, string text)
    {
        File.WriteAllText(path, text);
    }

    public static bool Exists(string path)
    {
        return File.Exists(path);
    }

    public static void Delete(string path)
    {
        File.Delete(path);
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public static string[] ReadAllLines(string path)
    {
        // Returns the file's lines without their line terminators.
        return File.ReadAllLines(path);
    }
}
