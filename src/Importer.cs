/*
 * Reads a Wavefront OBJ text file into a Unity Mesh in three passes over its lines: vertex
 * positions, texture coordinates, then triangle faces, with each array sized beforehand by Count.
 * Any exception during reading or parsing makes ImportObj return null.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;

public class Importer
{
	/// <summary>
	/// Shared by ImportObj and Count, so Count works only after ImportObj has filled it.
	/// </summary>
	private static string[] lines = null;

    public static Mesh ImportObj(string filePath)
    {
		try
		{

        lines = File.ReadAllLines(filePath);
        
        Vector3[] vertices = new Vector3[Count("v ")];
        Vector2[] uvs = new Vector2[Count("vt ")];
        int[] triangles = new int[Count("f ")*3];

        int i =0;
        foreach (string line in lines)
        {
            if (line.StartsWith("v "))
            {
                string[] param = line.Split(' ');
				float xOffset = -17; // Worldspace origin is too far away
                // Only x is shifted; y and z are kept as read.
                float x = float.Parse(param[1], CultureInfo.InvariantCulture) + xOffset;
                float y = float.Parse(param[2], CultureInfo.InvariantCulture);
                float z = float.Parse(param[3], CultureInfo.InvariantCulture);
                vertices[i]= new Vector3(x, y, z);
                i++;
            }
        }

        i= 0;
        foreach (string line in lines)
        {
            if (line.StartsWith("vt "))
            {
                string[] param = line.Split(' ');
                float x= float.Parse(param[1], CultureInfo.InvariantCulture);
                float y= float.Parse(param[2], CultureInfo.InvariantCulture);
                uvs[i]= new Vector2(x, y);
                i++;
            }
        }

        i= 0;
        foreach (string line in lines)
        {
            if (line.StartsWith("f "))
            {
                string[] param = line.Split(' ');
                // OBJ indices are 1-based and may be written as v/vt/vn, so only the part before
                // the first slash is kept and 1 is subtracted: "5/2/1" becomes vertex 4. Only the
                // first three corners are read, so each face line adds exactly one triangle.
                triangles[i]= int.Parse(param[1].Split('/')[0]) - 1;
                i++;
                triangles[i]= int.Parse(param[2].Split('/')[0]) - 1;
                i++;
                triangles[i]= int.Parse(param[3].Split('/')[0]) - 1;
                i++;
            }
        }

        lines = null;
        return new Mesh
        {
            vertices = vertices,
            uv= uvs,
            triangles= triangles
        };

		}
		catch
		{
			return null;
		}
    }

    private static int Count(string start)
    {
        int count = 0;
        foreach (string line in lines)
        {
            if (line.StartsWith(start))
            {
                count++;
            }
        }
        return count;
    }
}
