using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots a start's scene on a fresh engine, with PlayerPrefs in a new temporary folder.
/// </summary>
public static class TestHost
{
    public static string NewDataFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
        return dir;
    }

    public static void Boot(Action register, string scene, bool newData = true)
    {
        Host.Reset();
        Host.Echo = false;
        if (newData) NewDataFolder();
        register();
        Host.Boot(scene);
    }

    // Clears static fields that live as long as the process, as a new run of the program would have them.
    public static void ForgetStatics(Type type, params string[] fields)
    {
        foreach (var name in fields)
        {
            var field = type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }
    }

    public static void Run(params string[] commands)
    {
        foreach (var c in commands) Host.Execute(c);
    }
}
