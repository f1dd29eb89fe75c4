/*
 * Calls a generic method on a target after rebinding it to type arguments chosen at run time, for
 * when the types are only known as Type values.
 */
using System;
using System.Reflection;

public static class InvocationHelper
{
    public static object InvokeGenericMethodWithDynamicTypeArguments<T>(T target, MethodInfo methodInfo, object[] methodArguments, params Type[] typeArguments)
    {
        // The counts must match, so a method Foo<A,B> needs exactly two types here.
        if (methodInfo.GetGenericArguments().Length != typeArguments.Length)
        {
            throw new ArgumentException(string.Format("The method '{0}' has {1} type argument(s) but {2} type argument(s) were passed. The amounts must be equal.", methodInfo.Name, methodInfo.GetGenericArguments().Length, typeArguments.Length));
        }

        var genericMethodInfo = methodInfo.GetGenericMethodDefinition().MakeGenericMethod(typeArguments);
        return genericMethodInfo.Invoke(target, methodArguments);
    }
}
