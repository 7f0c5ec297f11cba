// Stand-in for iTween's iTweenPath: a named path of nodes set in the scene.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>();

    public static Vector3[] GetPath(string requestedName)
    {
        foreach (iTweenPath path in Object.FindObjectsOfType(typeof(iTweenPath)))
        {
            if (path.enabled && path.pathName.ToLower() == requestedName.ToLower())
                return path.nodes.ToArray();
        }
        Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
        return null;
    }
}
