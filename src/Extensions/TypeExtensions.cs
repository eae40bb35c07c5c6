/*
 * Reads a non-public instance field by name through reflection and casts its value to T.
 * GetType().GetField searches the object's runtime type with these flags.
 */
using System.Reflection;

namespace BlockOverlay.Extensions;

internal static class TypeExtensions
{
    public static T GetField<T>(this object instance, string fieldName)
    {
        FieldInfo field = instance.GetType().GetField(
            fieldName,
            BindingFlags.NonPublic | BindingFlags.Instance
        );

        return (T)field.GetValue(instance);
    }
}
