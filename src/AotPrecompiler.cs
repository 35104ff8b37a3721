/*
 * Warms the program up ahead of use. PrepareMethods has every declared method and constructor of
 * each closed type in this assembly compiled, and PrepareTypes runs each such type's static
 * initializer. A failure on one member or type is logged as a warning, and the loop goes on to the
 * rest.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// For the /aot argument: compiles the program's methods and runs its type initializers ahead of use.
/// </summary>
internal static class AotPrecompiler
{
    /// <summary>
    /// DeclaredOnly keeps inherited members from being prepared again for each derived type.
    /// </summary>
    private const BindingFlags AllDeclared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static void PrepareMethods()
    {
        foreach (Type type in typeof(AotPrecompiler).Assembly.GetTypes())
        {
            // An open generic type has no code to compile until it gets type arguments.
            if (type.ContainsGenericParameters)
            {
                continue;
            }

            foreach (MethodBase method in type.GetMethods(AllDeclared))
            {
                Prepare(method);
            }

            foreach (MethodBase constructor in type.GetConstructors(AllDeclared))
            {
                Prepare(constructor);
            }
        }
    }

    public static void PrepareTypes()
    {
        foreach (Type type in typeof(AotPrecompiler).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
            {
                continue;
            }

            try
            {
                // A type initializer runs at most once, so a later first use finds it already
                // done.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogWarning("PrepareTypes " + type.FullName + ": " + ex.Message);
            }
        }
    }

    private static void Prepare(MethodBase method)
    {
        // An abstract method has no body to compile.
        if (method.IsAbstract || method.ContainsGenericParameters)
        {
            return;
        }

        try
        {
            RuntimeHelpers.PrepareMethod(method.MethodHandle);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogWarning("PrepareMethod " + method.DeclaringType?.FullName + "." + method.Name + ": " + ex.Message);
        }
    }
}
