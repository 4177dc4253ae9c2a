// Replacement for the outside OBJ loader (Dummiesman.OBJLoader), which no package registry serves here.
// Load reads the file for real: vertices ("v") and faces ("f" as i, i/t, i//n or i/t/n, negative indexes
// counting back), polygons fanned into triangles, and each object or group ("o", "g") a child with a
// MeshFilter; a file without either is one child. The engine is left-handed and OBJ files right-handed,
// so x is mirrored on loading; the app's default flip (a scale of -1 on x) turns it back.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Dummiesman
{
    public class OBJLoader
    {
        public GameObject Load(string path)
        {
            GameObject root = new GameObject(Path.GetFileNameWithoutExtension(path));
            List<Vector3> fileVertices = new List<Vector3>();
            string partName = "default";
            List<int> partIndexes = new List<int>();

            foreach (string rawLine in File.ReadLines(path))
            {
                string[] words = rawLine.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                switch (words[0])
                {
                    case "v":
                        fileVertices.Add(new Vector3(-ParseFloat(words[1]), ParseFloat(words[2]), ParseFloat(words[3])));
                        break;
                    case "o":
                    case "g":
                        AddPart(root, partName, partIndexes, fileVertices);
                        partName = words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : "default";
                        partIndexes.Clear();
                        break;
                    case "f":
                        // A polygon of n corners becomes the fan (0, i, i + 1).
                        int[] corners = new int[words.Length - 1];
                        for (int i = 0; i < corners.Length; i++)
                        {
                            int index = int.Parse(words[i + 1].Split('/')[0], CultureInfo.InvariantCulture);
                            corners[i] = index < 0 ? fileVertices.Count + index : index - 1;
                        }
                        for (int i = 1; i + 1 < corners.Length; i++)
                        {
                            partIndexes.AddRange(new[] { corners[0], corners[i], corners[i + 1] });
                        }
                        break;
                }
            }
            AddPart(root, partName, partIndexes, fileVertices);
            return root;
        }

        private static float ParseFloat(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>
        /// Makes a child holding the part's faces, with only the vertices that they use.
        /// </summary>
        private static void AddPart(GameObject root, string name, List<int> fileIndexes, List<Vector3> fileVertices)
        {
            if (fileIndexes.Count == 0)
            {
                return;
            }
            Dictionary<int, int> partIndexOf = new Dictionary<int, int>();
            List<Vector3> vertices = new List<Vector3>();
            int[] triangles = new int[fileIndexes.Count];
            for (int i = 0; i < fileIndexes.Count; i++)
            {
                if (!partIndexOf.TryGetValue(fileIndexes[i], out int partIndex))
                {
                    partIndex = vertices.Count;
                    partIndexOf.Add(fileIndexes[i], partIndex);
                    vertices.Add(fileVertices[fileIndexes[i]]);
                }
                triangles[i] = partIndex;
            }
            GameObject part = new GameObject(name);
            part.AddComponent<MeshFilter>().mesh = new Mesh { name = name, vertices = vertices.ToArray(), triangles = triangles };
            part.transform.SetParent(root.transform, false);
        }
    }
}
