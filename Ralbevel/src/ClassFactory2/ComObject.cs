using System;
using System.Runtime.CompilerServices;

namespace Ralbevel.ClassFactory2
{
    /// <summary>
    /// Base of the licence-server wrappers (RegSys, RegSys4): creates the server's COM class.
    /// The server is a licensed COM class (IClassFactory2); here its creatable class is the
    /// stand-in of stubs/, which always refuses.
    /// </summary>
    public abstract class ComObject
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static TInterface CreateComObject<TInterface>(Type comClass) where TInterface : class
        {
            return (TInterface)Tools.ClassFactory.CreateInstance(comClass);
        }
    }
}

namespace Ralbevel.ClassFactory2.Tools
{
    /// <summary>
    /// Creates an instance of a COM class.
    /// </summary>
    public static class ClassFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object CreateInstance(Type comClass)
        {
            return Activator.CreateInstance(comClass);
        }
    }
}

namespace Ralbevel.ClassFactory2.VBInterop
{
    /// <summary>
    /// RegSys.cs imports this namespace; nothing of it is called.
    /// </summary>
    internal static class VBInteropNamespace
    {
    }
}
