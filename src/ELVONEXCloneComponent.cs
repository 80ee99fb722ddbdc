using UnityEngine;
using UnityEngine.SceneManagement;

using System.Reflection;

/// <summary>
/// Copies a component onto another GameObject by adding one of the same runtime type and copying
/// its field values through reflection.
/// </summary>
public class CYECloneComponent : MonoBehaviour
{

    public CYECloneComponent()
    {

    }

    public static Component CopyComponent(Component original, GameObject destination)
    {
        System.Type type = original.GetType();
        Component copy = destination.AddComponent(type);
        // Copied fields can be restricted with BindingFlags
        System.Reflection.FieldInfo[] fields = type.GetFields();
        foreach (System.Reflection.FieldInfo field in fields)
        {
            field.SetValue(copy, field.GetValue(original));
        }
        return copy;
    }
}
