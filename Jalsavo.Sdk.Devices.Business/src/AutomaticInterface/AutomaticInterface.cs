/*
 * Declares two internal marker attributes: one for classes, with three optional arguments, and one
 * for methods, properties and events.
 */
using System;


namespace AutomaticInterface;


[AttributeUsage(AttributeTargets.Class)]
internal sealed class GenerateAutomaticInterfaceAttribute(string namespaceName = "", string interfaceName = "", bool asInternal = false)
    : Attribute;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
internal sealed class IgnoreAutomaticInterfaceAttribute : Attribute;
