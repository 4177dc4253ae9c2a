using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the standalone app as a user does: typed commands, the printed screen, meshes made on the fly.
/// </summary>
public class Session
{
    public static readonly string Box = Prism(0, 2, -1, -1, 1, -1, 1, 1, -1, 1);

    public readonly StandaloneApp App = new StandaloneApp();
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public readonly StringWriter Log = new StringWriter();
    public string Screen;

    /// <summary>
    /// OBJ text of a prism: the polygon of the (x, z) corners from height y0 to y1, its bottom, its top and a side
    /// a corner. Faces count back from the last vertex, so that prisms can follow each other in one file.
    /// </summary>
    public static string Prism(float y0, float y1, params float[] cornersXZ)
    {
        int n = cornersXZ.Length / 2;
        StringBuilder obj = new StringBuilder();
        foreach (float y in new[] { y0, y1 })
        {
            for (int i = 0; i < n; i++)
            {
                obj.Append(FormattableString.Invariant($"v {cornersXZ[2 * i]} {y} {cornersXZ[2 * i + 1]}\n"));
            }
        }
        // Bottom corner i is vertex i - 2n, top corner i is vertex i - n.
        obj.Append("f " + string.Join(" ", Enumerable.Range(-2 * n, n)) + "\n");
        obj.Append("f " + string.Join(" ", Enumerable.Range(-n, n)) + "\n");
        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            obj.Append($"f {i - 2 * n} {j - 2 * n} {j - n} {i - n}\n");
        }
        return obj.ToString();
    }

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
