// Stand-in of the Android runtime: Java.Lang.Object (the managed peer of a Java object, with GetObject<T> and its
// type map built from [Register]), Java.Lang.Throwable and Java.Lang.IComparable of Mono.Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    /// <summary>
    /// The managed peer of a Java object: it holds a global reference and is registered, so the same Java object
    /// always gives the same peer.
    /// </summary>
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject, IJavaPeerable
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        private IntPtr handle;
        private bool disposed;

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
            {
                SetHandle(handle, transfer);
            }
        }

        public IntPtr Handle => handle;

        public virtual JniPeerMembers JniPeerMembers => _members;

        public JniObjectReference PeerReference => disposed ? throw new ObjectDisposedException(GetType().FullName) : new JniObjectReference(handle);

        protected virtual IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => _members.ManagedPeerType;

        internal IntPtr GetThresholdClass() => ThresholdClass;

        internal Type GetThresholdType() => ThresholdType;

        /// <summary>
        /// Takes a global reference to the Java object, lets go of the given one as transfer says, and registers
        /// this peer for it.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            var target = Vm.Deref(value) ?? throw new ArgumentException("A peer needs a Java object.", nameof(value));
            handle = Vm.NewGlobal(target);
            Vm.Release(value, transfer);
            if ((transfer & JniHandleOwnership.DoNotRegister) == 0)
            {
                Vm.RegisterPeer(target, this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the global reference; later calls through this peer throw ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            Vm.UnregisterPeer(Vm.Deref(handle)!, this);
            Vm.DeleteGlobal(handle);
            handle = IntPtr.Zero;
            disposed = true;
        }

        /// <summary>
        /// The peer of the Java object behind handle: the registered one, else a new one of the type the type map
        /// gives for its Java class (an abstract class or interface gives its Invoker).
        /// </summary>
        public static T? GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            var target = Vm.Deref(handle);
            if (target == null)
            {
                return null;
            }
            var peer = Vm.PeerOf(target);
            if (peer != null)
            {
                Vm.Release(handle, transfer);
                return (T)(object)peer;
            }
            return (T)TypeMap.Create(target.Class, typeof(T), handle, transfer);
        }

        public static T? GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }
    }

    /// <summary>
    /// A Java exception, surfaced in managed code.
    /// </summary>
    public class Throwable : Exception
    {
        internal Throwable(string javaClassName, string? message) : base(message == null ? javaClassName : javaClassName + ": " + message)
        {
        }
    }

    /// <summary>
    /// java.lang.Comparable.
    /// </summary>
    public interface IComparable : IJavaObject
    {
        int CompareTo(Object? o);
    }

    /// <summary>
    /// Java class name to managed type, from the [Register] attributes of the assemblies that bind Java types.
    /// </summary>
    internal static class TypeMap
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        /// <summary>
        /// Makes the peer: the first bound type found walking the Java class, its superclasses, then their
        /// interfaces, that fits T; its (IntPtr, JniHandleOwnership) constructor takes the handle.
        /// </summary>
        public static object Create(JClass cls, Type wanted, IntPtr handle, JniHandleOwnership transfer)
        {
            var names = cls.Chain().Select(c => c.Name).Concat(cls.Chain().SelectMany(c => Interfaces(c)).Select(i => i.Name));
            var type = names.Select(Find).Where(t => t != null && wanted.IsAssignableFrom(t)).FirstOrDefault()
                ?? Concrete(wanted)
                ?? throw new InvalidCastException($"No managed type binds {cls.Name} as {wanted}.");
            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, transfer }, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static IEnumerable<JClass> Interfaces(JClass cls)
        {
            return cls.Interfaces.SelectMany(i => new[] { i }.Concat(Interfaces(i)));
        }

        private static Type? Find(string name)
        {
            lock (types)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !scanned.Contains(a)))
                {
                    scanned.Add(assembly);
                    if (assembly == typeof(TypeMap).Assembly || assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                    {
                        foreach (var type in assembly.GetTypes())
                        {
                            Add(type);
                        }
                    }
                }
                return types.TryGetValue(name, out var found) ? Concrete(found) : null;
            }
        }

        /// <summary>
        /// Keeps the most general type registered for a name (a class over its Invoker, an interface over its).
        /// </summary>
        private static void Add(Type type)
        {
            var register = type.GetCustomAttribute<RegisterAttribute>(false);
            if (register != null && (!types.TryGetValue(register.Name, out var known) || type.IsAssignableFrom(known)))
            {
                types[register.Name] = type;
            }
        }

        /// <summary>
        /// A type that can be made: the type itself, or the Invoker of an abstract class or interface.
        /// </summary>
        private static Type? Concrete(Type type)
        {
            if (!type.IsAbstract)
            {
                return type;
            }
            var invoker = type.IsInterface ? type.GetCustomAttribute<RegisterAttribute>(false)?.Connector : type.FullName + "Invoker";
            return string.IsNullOrEmpty(invoker) ? null : type.Assembly.GetType(invoker!);
        }
    }
}
