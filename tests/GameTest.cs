/*
 * Base for the scene tests. The constructor points PERSISTENT_DATA_PATH at a new folder under the
 * temp path and starts copying each Unity log message into Log, and Dispose stops the copying. The
 * helpers wrap the static Host, UserData.Instance and the active scene, which all tests share, so
 * parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own save folder and sees what the game logs.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected readonly string SaveFile;

    protected GameTest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        SaveFile = Path.Combine(folder, "playerInfo_v1.0.1.dat");
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        Log.Add(condition);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }

    protected static UserData Data
    {
        get { return UserData.Instance; }
    }

    protected static string Scene
    {
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            // Host.Run gives an empty string on success, so any other reply fails the test with
            // that text.
            Assert.Equal(string.Empty, Host.Run(command));
        }
    }

    protected static T Find<T>(string name)
    {
        return Host.Find<T>(name);
    }

    protected static bool Active(string name)
    {
        return Find<Transform>(name) != null;
    }

    /// <summary>Saves and starts again in the scene, as a player reopening the game.</summary>
    protected static void Restart(string scene)
    {
        Data.Save();
        Host.Start(scene);
    }
}
