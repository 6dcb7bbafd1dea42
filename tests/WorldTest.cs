// Base of every test: the world is static, so tests run one at a time, each on a cleared world,
// with the stand-ins' log lines captured.
using System;
using System.IO;
using FistVR;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class WorldTest : IDisposable
{
    private readonly StringWriter m_log = new StringWriter();
    private readonly TextWriter m_console = Console.Out;

    protected WorldTest()
    {
        World.Clear();
        GM.CurrentPlayerBody = null;
        GM.CurrentSceneSettings = new FVRSceneSettings();
        Console.SetOut(m_log);
    }

    /// <summary>The log lines written so far; reading it starts a new stretch.</summary>
    protected string TakeLog()
    {
        string text = m_log.ToString();
        m_log.GetStringBuilder().Clear();
        return text;
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(expected == actual, "expected " + expected + ", got " + actual);
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
    }
}
