using System;

namespace BRAMENEX
{
    /// <summary>
    /// Marks a method that DuplicateHelper calls on a copy made in the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class OnDuplicateEventAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field that lists texture property names of the object's material (editor hint).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MaterialTextureNameAttribute : Attribute
    {
    }
}

namespace WelvoVex
{
    /// <summary>
    /// Editor hint: offers a button that creates a child object for the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CreateChildAttribute : Attribute
    {
        public readonly string childName, buttonText, prefab;

        public CreateChildAttribute(string childName, string buttonText, string prefab)
        {
            this.childName = childName;
            this.buttonText = buttonText;
            this.prefab = prefab;
        }
    }

    /// <summary>
    /// Editor hint: shows the field only while the named member is true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConditionalFieldAttribute : Attribute
    {
        public readonly string fieldToCheck;
        public readonly bool hideInInspector;

        public ConditionalFieldAttribute(string fieldToCheck, bool hideInInspector = false)
        {
            this.fieldToCheck = fieldToCheck;
            this.hideInInspector = hideInInspector;
        }
    }
}
