using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Base of every test: a fresh stand-in world with its own save folder, and input fed through
/// the stand-in's devices as a player would.
/// </summary>
public abstract class TestWorld : IDisposable
{
    protected TestWorld()
    {
        string folder = Path.Combine(Path.GetTempPath(), "restaurant-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        EngineLoop.Reset();
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step();
    }

    protected static void Seconds(float seconds)
    {
        EngineLoop.Run(seconds);
    }

    /// <summary>Presses a key for one frame and releases it.</summary>
    protected static void Tap(Key key)
    {
        Keyboard.current[key].Press();
        Frames();
        Keyboard.current[key].Release();
        Frames();
    }

    /// <summary>Holds a key for the given seconds, then releases it.</summary>
    protected static void Hold(Key key, float seconds)
    {
        Keyboard.current[key].Press();
        Seconds(seconds);
        Keyboard.current[key].Release();
        Frames();
    }
}
