/*
 * Wraps one in-process player for a single test: text commands go in and their output comes back
 * as one string. Scene paths are resolved to objects, components, visibility and outline state.
 * The constructor starts the player before any query is made. Tests drive static instances such as
 * ViewFrameComponent.Instance, so sessions must not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DltFramework;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A player started in-process on the placeholder scene, with the platform stand-in on a free port when asked.
public sealed class Session : IDisposable
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public readonly Player Player = new Player(TextWriter.Null);
    public readonly PlatformServer Platform;
    public readonly StringWriter PlatformLog = new StringWriter();
    public readonly string StartOutput;

    public Session(bool platform = false, string assets = null)
    {
        var port = 1;
        if (platform)
        {
            // Binding to port 0 lets the operating system choose a free port. The probe is stopped
            // before PlatformServer binds that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Platform = new PlatformServer(port, Path.Combine(Root, "stubs/CloudPlatform/users.json"), TextWriter.Synchronized(PlatformLog));
            Platform.Start();
        }
        StartOutput = Player.Start("http://127.0.0.1:" + port, assets ?? Path.Combine(Root, "src/Assets/StreamingAssets"));
    }

    /// <summary>
    /// Walks up parent directories until one holds src/Game.csproj. TrimEnd drops a trailing slash,
    /// without which GetDirectoryName would return the same directory.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "src/Game.csproj")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>
    /// Commands run in the given order, and their outputs are joined with no separator.
    /// </summary>
    public string Do(params string[] commands) => string.Concat(commands.Select(Player.Execute));

    public GameObject Get(string path) => Player.Resolve(path);

    public bool Shown(string path) => Get(path).activeInHierarchy;

    /// <summary>
    /// Window names are the look lines that start with a bracket, in output order, with the
    /// brackets removed.
    /// </summary>
    public string[] Windows() => Do("look").Split('\n').Where(l => l.StartsWith("[")).Select(l => l.Trim().Trim('[', ']')).ToArray();

    public T Of<T>(string path) => Get(path).GetComponent<T>();

    /// <summary>
    /// The outline sits on a separate object named after the lowercased device plus _mesh, so
    /// TLT_dr_a reads tlt_dr_a_mesh.
    /// </summary>
    public bool Outlined(string device) => Of<MeshOutline>(device.ToLowerInvariant() + "_mesh").enabled;

    public void ShowModeSelection()
    {
        ViewFrameComponent.Instance.HideView(typeof(Login));
        ViewFrameComponent.Instance.ShowView(typeof(ModeSelection));
    }

    public void Dispose() => Platform?.Dispose();
}
