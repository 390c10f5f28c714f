// Stand-in for Il2CppInterop and the game's IL2CPP runtime. Neither is served by a package
// registry here, and the runtime is the game's own engine, so this file keeps a small runtime of
// its own: objects are zeroed blocks of unmanaged memory with their class handle in the header and
// one pointer-sized slot per field, and native method bodies are delegates that the host hands in.
// It has only the members that PlayTimelineOneShot calls, and one for the host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Common.Attributes
{
    public sealed class CallerCountAttribute : Attribute
    {
        public CallerCountAttribute(int count)
        {
        }
    }

    public sealed class CachedScanResultsAttribute : Attribute
    {
        public int RefRangeStart;
        public int RefRangeEnd;
        public int XrefRangeStart;
        public int XrefRangeEnd;
        public long MetadataInitTokenRva;
        public long MetadataInitFlagRva;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>
    /// Managed wrapper over a native object, which it knows by pointer alone.
    /// </summary>
    public class Il2CppObjectBase
    {
        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr;
    }

    /// <summary>
    /// A native exception brought back across the boundary.
    /// </summary>
    public class Il2CppException : Exception
    {
        public Il2CppException(string message)
            : base(message)
        {
        }

        public static void RaiseExceptionIfNecessary(IntPtr returnedException)
        {
            if (returnedException == IntPtr.Zero)
            {
                return;
            }
            GCHandle handle = GCHandle.FromIntPtr(returnedException);
            Exception exception = (Exception)handle.Target;
            handle.Free();
            throw new Il2CppException(exception.Message);
        }
    }

    /// <summary>
    /// The native body of a method: the object it runs on and its array of argument pointers.
    /// </summary>
    public unsafe delegate IntPtr NativeMethodBody(IntPtr obj, void** args);

    public static unsafe class IL2CPP
    {
        private sealed class NativeClass
        {
            public readonly Dictionary<string, IntPtr> Fields = new Dictionary<string, IntPtr>();
            public readonly ConcurrentDictionary<int, IntPtr> Methods = new ConcurrentDictionary<int, IntPtr>();
        }

        private sealed class NativeField
        {
            public uint Offset;
        }

        private sealed class NativeMethod
        {
            public NativeMethodBody Body;
        }

        /// <summary>
        /// The object header holds the class handle; the field slots follow it.
        /// </summary>
        private static readonly int HeaderSize = IntPtr.Size;

        private static readonly ConcurrentDictionary<(string, string, string), IntPtr> Classes = new ConcurrentDictionary<(string, string, string), IntPtr>();

        private static IntPtr NewHandle(object target)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }

        private static T Resolve<T>(IntPtr handle)
        {
            return (T)GCHandle.FromIntPtr(handle).Target;
        }

        public static IntPtr GetIl2CppClass(string assemblyName, string namespaze, string className)
        {
            return Classes.GetOrAdd((assemblyName, namespaze, className), _ => NewHandle(new NativeClass()));
        }

        public static IntPtr GetIl2CppField(IntPtr clazz, string fieldName)
        {
            NativeClass nativeClass = Resolve<NativeClass>(clazz);
            lock (nativeClass.Fields)
            {
                if (!nativeClass.Fields.TryGetValue(fieldName, out IntPtr field))
                {
                    field = NewHandle(new NativeField { Offset = (uint)(HeaderSize + nativeClass.Fields.Count * IntPtr.Size) });
                    nativeClass.Fields.Add(fieldName, field);
                }
                return field;
            }
        }

        public static uint il2cpp_field_get_offset(IntPtr field)
        {
            return Resolve<NativeField>(field).Offset;
        }

        public static IntPtr GetIl2CppMethodByToken(IntPtr clazz, int token)
        {
            return Resolve<NativeClass>(clazz).Methods.GetOrAdd(token, _ => NewHandle(new NativeMethod()));
        }

        /// <summary>
        /// For the host's side: gives a method its native body, which the game's compiled code
        /// would otherwise be.
        /// </summary>
        public static void SetNativeMethodBody(IntPtr method, NativeMethodBody body)
        {
            Resolve<NativeMethod>(method).Body = body;
        }

        /// <summary>
        /// The stand-in has no native static initialisers, so nothing runs.
        /// </summary>
        public static void il2cpp_runtime_class_init(IntPtr klass)
        {
        }

        /// <summary>
        /// Nothing collects native objects here, so the block is never freed.
        /// </summary>
        public static IntPtr il2cpp_object_new(IntPtr klass)
        {
            int size = HeaderSize + Resolve<NativeClass>(klass).Fields.Count * IntPtr.Size;
            IntPtr obj = Marshal.AllocHGlobal(size);
            new Span<byte>((void*)obj, size).Clear();
            *(IntPtr*)obj = klass;
            return obj;
        }

        public static void il2cpp_gc_wbarrier_set_field(IntPtr obj, IntPtr targetAddress, IntPtr value)
        {
            *(IntPtr*)targetAddress = value;
        }

        /// <summary>
        /// The stand-in has no native subclasses, so the method is its own override.
        /// </summary>
        public static IntPtr il2cpp_object_get_virtual_method(IntPtr obj, IntPtr method)
        {
            return method;
        }

        public static IntPtr il2cpp_runtime_invoke(IntPtr method, IntPtr obj, void** param, ref IntPtr exc)
        {
            NativeMethodBody body = Resolve<NativeMethod>(method).Body;
            if (body == null)
            {
                return IntPtr.Zero;
            }
            try
            {
                return body(obj, param);
            }
            catch (Exception exception)
            {
                exc = NewHandle(exception);
                return IntPtr.Zero;
            }
        }

        public static IntPtr Il2CppObjectBaseToPtr(InteropTypes.Il2CppObjectBase obj)
        {
            return obj == null ? IntPtr.Zero : obj.Pointer;
        }

        public static IntPtr Il2CppObjectBaseToPtrNotNull(InteropTypes.Il2CppObjectBase obj)
        {
            IntPtr pointer = Il2CppObjectBaseToPtr(obj);
            if (pointer == IntPtr.Zero)
            {
                throw new NullReferenceException();
            }
            return pointer;
        }
    }
}
