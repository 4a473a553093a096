/*
 * Finds MagicaVoxel model files on disk and turns one into a mesh GameObject. GetVoxVariants lists
 * the files for a model name and remembers each list in the cache the caller passes in. ImportVox
 * reads the file's chunks into a voxel grid with a palette, with vox z mapped to Unity y. It then
 * builds one coloured quad for each voxel face that no filled neighbour hides. Any file that
 * cannot be read gives a logged warning and null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class RuntimeVoxImporter
{
    // Outward normal of each cube face, and the corner and edges that wind its quad clockwise from outside
    private static readonly int[,] FaceNormals = { { 1, 0, 0 }, { -1, 0, 0 }, { 0, 1, 0 }, { 0, -1, 0 }, { 0, 0, 1 }, { 0, 0, -1 } };
    /// <summary>
    /// Faces come in the order +x, -x, +y, -y, +z, -z. Positive faces start one unit out along
    /// their axis, so face 0 is the quad at x + 1 spanned by the y and z edges.
    /// </summary>
    private static readonly Vector3[] FaceCorners = { new Vector3(1, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 0) };
    private static readonly Vector3[] FaceEdgesA = { new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
    private static readonly Vector3[] FaceEdgesB = { new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0) };

    /// <summary>
    /// The lookup is case-sensitive. A missing folder gives an empty list, and empty lists are
    /// cached too, so files added later are not seen. Ordinal sorting of the full paths puts
    /// Name.vox first, then Name_10.vox, then Name_2.vox.
    /// </summary>
    public static List<string> GetVoxVariants(string modelName, ref Dictionary<string, List<string>> cache)
    {
        List<string> variants;
        if (cache.TryGetValue(modelName, out variants))
        {
            return variants;
        }

        variants = new List<string>();
        string folder = Path.Combine(Application.dataPath, "Vox");
        if (Directory.Exists(folder))
        {
            // "Name.vox" and numbered variants like "Name_2.vox"
            var pattern = new Regex("^" + Regex.Escape(modelName) + "(_[0-9]+)?$");
            foreach (var file in Directory.GetFiles(folder, "*.vox"))
            {
                if (pattern.IsMatch(Path.GetFileNameWithoutExtension(file)))
                {
                    variants.Add(file);
                }
            }
            variants.Sort(StringComparer.Ordinal);
        }
        cache[modelName] = variants;
        return variants;
    }

    public static GameObject ImportVox(string path, Material material)
    {
        int sizeX = 0, sizeY = 0, sizeZ = 0;
        byte[] voxels = null;
        Color[] palette = null;
        try
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "VOX ")
                {
                    Debug.LogWarning("Not a MagicaVoxel file: " + path);
                    return null;
                }
                reader.ReadInt32();

                // Children follow their parent's content, so the chunks can be read one after another
                while (reader.BaseStream.Position + 12 <= reader.BaseStream.Length)
                {
                    // A chunk header is an id, a content size and a children size, 12 bytes in
                    // all, which is why the loop needs 12 bytes left.
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int contentSize = reader.ReadInt32();
                    reader.ReadInt32();
                    // A negative size would move the stream backwards, so reading stops there.
                    if (contentSize < 0)
                    {
                        break;
                    }
                    long contentEnd = reader.BaseStream.Position + contentSize;

                    // Only the first model counts. Once XYZI has been read, later SIZE and XYZI
                    // chunks are ignored, but a later RGBA chunk replaces the palette.
                    if (id == "SIZE" && voxels == null)
                    {
                        sizeX = reader.ReadInt32();
                        sizeY = reader.ReadInt32();
                        sizeZ = reader.ReadInt32();
                    }
                    else if (id == "XYZI" && voxels == null)
                    {
                        int count = reader.ReadInt32();
                        // Each voxel takes four bytes: x, y, z and a color index.
                        voxels = reader.ReadBytes(count * 4);
                    }
                    else if (id == "RGBA")
                    {
                        palette = new Color[256];
                        for (int i = 0; i < 256; i++)
                        {
                            byte[] rgba = reader.ReadBytes(4);
                            palette[i] = new Color(rgba[0] / 255f, rgba[1] / 255f, rgba[2] / 255f, rgba[3] / 255f);
                        }
                    }
                    reader.BaseStream.Position = contentEnd;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Unable to read vox file " + path + ": " + e.Message);
            return null;
        }

        if (voxels == null || sizeX <= 0 || sizeY <= 0 || sizeZ <= 0)
        {
            Debug.LogWarning("No voxels found in vox file: " + path);
            return null;
        }

        // MagicaVoxel's z is up, Unity's y is up
        var colorIndices = new byte[sizeX, sizeZ, sizeY];
        for (int i = 0; i + 3 < voxels.Length; i += 4)
        {
            // Voxels outside the declared size are dropped. A later voxel at the same place
            // overwrites an earlier one.
            if (voxels[i] < sizeX && voxels[i + 1] < sizeY && voxels[i + 2] < sizeZ)
            {
                colorIndices[voxels[i], voxels[i + 2], voxels[i + 1]] = voxels[i + 3];
            }
        }

        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        var colors = new List<Color>();
        // The model is centred on x and z with its base at y 0. A model 4 wide in x and 6 in vox y
        // spans x from -2 to 2 and z from -3 to 3.
        var offset = new Vector3(-sizeX / 2f, 0, -sizeY / 2f);
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeZ; y++)
            {
                for (int z = 0; z < sizeY; z++)
                {
                    byte colorIndex = colorIndices[x, y, z];
                    // Index 0 is empty space. Index i takes palette entry i - 1, so index 1 uses
                    // the first RGBA colour, and without an RGBA chunk every voxel is mid grey.
                    if (colorIndex == 0)
                    {
                        continue;
                    }
                    Color color = palette != null ? palette[colorIndex - 1] : new Color(0.5f, 0.5f, 0.5f, 1f);
                    var voxelPosition = new Vector3(x, y, z) + offset;
                    for (int face = 0; face < 6; face++)
                    {
                        int nx = x + FaceNormals[face, 0];
                        int ny = y + FaceNormals[face, 1];
                        int nz = z + FaceNormals[face, 2];
                        // A face is built only where its neighbour is outside the grid or empty.
                        if (nx >= 0 && ny >= 0 && nz >= 0 && nx < sizeX && ny < sizeZ && nz < sizeY && colorIndices[nx, ny, nz] != 0)
                        {
                            continue;
                        }
                        // Each face gets four vertices of its own and the triangles (0,1,2) and
                        // (0,2,3), so colours and normals stay flat per face.
                        int first = vertices.Count;
                        Vector3 corner = voxelPosition + FaceCorners[face];
                        vertices.Add(corner);
                        vertices.Add(corner + FaceEdgesA[face]);
                        vertices.Add(corner + FaceEdgesA[face] + FaceEdgesB[face]);
                        vertices.Add(corner + FaceEdgesB[face]);
                        triangles.Add(first);
                        triangles.Add(first + 1);
                        triangles.Add(first + 2);
                        triangles.Add(first);
                        triangles.Add(first + 2);
                        triangles.Add(first + 3);
                        colors.Add(color);
                        colors.Add(color);
                        colors.Add(color);
                        colors.Add(color);
                    }
                }
            }
        }

        var mesh = new Mesh();
        // The index format is set before the vertices because a 16-bit mesh accepts at most 65535
        // vertices. Triangles are assigned after the vertices so that every index points at an
        // existing vertex.
        mesh.indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.colors = colors.ToArray();
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        var go = new GameObject(Path.GetFileNameWithoutExtension(path));
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }
}
