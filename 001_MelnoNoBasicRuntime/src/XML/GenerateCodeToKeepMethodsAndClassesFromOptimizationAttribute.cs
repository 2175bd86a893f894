using System;

namespace MelnoNo.BasicRuntime.XML
{
    /// <summary>
    /// Marks a class whose members are reached only by reflection (XML serialization), so that a
    /// build step that strips unused code keeps them. It carries no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class GenerateCodeToKeepMethodsAndClassesFromOptimizationAttribute : Attribute
    {
    }
}
