using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the standalone app as a user does: typed commands, the printed screen, meshes made on the fly.
/// </summary>
public class Session
{
    public const string Box = "o Box\nv -1 0 -1\nv 1 0 -1\nv 1 0 1\nv -1 0 1\nv -1 2 -1\nv 1 2 -1\nv 1 2 1\nv -1 2 1\n" +
        "f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n";

    public readonly StandaloneApp App = new StandaloneApp();
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public readonly StringWriter Log = new StringWriter();
    public string Screen;

    public Session()
    {
        Console.SetOut(Log);
        Screen = App.Screen();
    }

    public string Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Screen = App.Execute(command);
        }
        return Screen;
    }

    /// <summary>
    /// Writes the OBJ text as name.obj and returns its path without the extension.
    /// </summary>
    public string Mesh(string name, string obj)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllText(path + ".obj", obj);
        return path;
    }

    public string LoadAndInitialise(string obj) => Run("App.CloseHelpDialogue", "App.selectMeshPathInput " + Mesh("mesh", obj),
        "App.TryLoadMeshFromInputPath", "App.InnitializeMesh");

    public T Field<T>(string objectName, string field) where T : class
    {
        foreach (Component component in App[objectName].GetComponentsInChildren<MonoBehaviour>())
        {
            FieldInfo info = StandaloneApp.FindField(component.GetType(), field);
            if (info != null) return (T)info.GetValue(component);
        }
        return null;
    }

    /// <summary>
    /// The LINE entities of a DXF file as start x, start y, end x, end y, and the TEXT positions as x, y.
    /// </summary>
    public static (float[][] lines, float[][] texts) ReadDxf(string path)
    {
        string[] dxf = File.ReadAllLines(path);
        float[][] Entities(string type, int[] offsets) => Enumerable.Range(0, dxf.Length).Where(i => dxf[i] == type)
            .Select(i => offsets.Select(o => float.Parse(dxf[i + o])).ToArray()).ToArray();
        return (Entities("LINE", new[] { 6, 8, 12, 14 }), Entities("TEXT", new[] { 6, 8 }));
    }
}
