// Stand-in of the Android runtime: the Android.Runtime members of Mono.Android the binding calls (Register,
// JniHandleOwnership, IJavaObject, XAPeerMembers, JNIEnv, JNINativeWrapper, JavaList), over the VM stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using Java.Interop;

namespace Android.Runtime
{
    /// <summary>
    /// Names the Java type or member a managed one binds; on types it feeds GetObject's type map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }

        public string? Signature { get; }

        /// <summary>
        /// For an interface: the name of its Invoker type.
        /// </summary>
        public string? Connector { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>
    /// What a callee does with a reference handed to it.
    /// </summary>
    [Flags]
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 0x10,
    }

    /// <summary>
    /// A managed object that stands for a Java object.
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>
    /// The peer members of a bound class, with Xamarin.Android's dispatch rule: a call is virtual only when the
    /// peer's ThresholdType is its own type; otherwise it runs non-virtually in the class of its ThresholdClass,
    /// so that a managed override calling its base method does not come back to itself.
    /// </summary>
    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }

        internal override bool UsesVirtualDispatch(IJavaPeerable value)
        {
            return !(value is Java.Lang.Object peer) || peer.GetThresholdType() == value.GetType();
        }

        internal override JClass NonVirtualClass(IJavaPeerable value)
        {
            var thresholdClass = value is Java.Lang.Object peer ? peer.GetThresholdClass() : IntPtr.Zero;
            return thresholdClass == IntPtr.Zero ? base.NonVirtualClass(value) : Vm.ClassOf(thresholdClass);
        }
    }

    /// <summary>
    /// The JNI functions the binding calls.
    /// </summary>
    public static class JNIEnv
    {
        public static void DeleteLocalRef(IntPtr handle)
        {
            Vm.DeleteLocal(handle);
        }

        public static IntPtr NewGlobalRef(IntPtr handle)
        {
            return Vm.NewGlobal(Vm.Deref(handle));
        }

        public static void DeleteGlobalRef(IntPtr handle)
        {
            Vm.DeleteGlobal(handle);
        }

        public static IntPtr ToLocalJniHandle(IJavaObject? value)
        {
            return value == null ? IntPtr.Zero : Vm.NewLocal(Vm.Deref(value.Handle));
        }

        public static IntPtr NewString(string? text)
        {
            return text == null ? IntPtr.Zero : Vm.NewLocal(Vm.NewString(text));
        }

        public static string? GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            var text = (string?)Vm.Deref(handle)?.Native;
            Vm.Release(handle, transfer);
            return text;
        }

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz)
        {
            var target = Vm.Deref(obj);
            return target == null || target.Class.IsAssignableTo(Vm.ClassOf(clazz));
        }

        public static string? GetClassNameFromInstance(IntPtr obj)
        {
            return Vm.Deref(obj)?.Class.Name.Replace('/', '.');
        }

        public static IntPtr GetObjectClass(IntPtr obj)
        {
            var target = Vm.Deref(obj) ?? throw Vm.Throw("java/lang/NullPointerException", null);
            return Vm.NewLocal(Vm.Deref(Vm.ClassRef(target.Class)));
        }

        public static IntPtr GetMethodID(IntPtr kls, string name, string sig)
        {
            var key = name + "." + sig;
            return new IntPtr(Vm.MethodId(Vm.Method(Vm.ClassOf(kls), key, false, Vm.Kind(sig.Substring(sig.IndexOf(')') + 1)))));
        }

        /// <summary>
        /// Calls an object-returning method virtually, on the object's own class.
        /// </summary>
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr jmethod)
        {
            var m = Vm.MethodOfId(jmethod);
            if (m.Return != 'L')
            {
                throw new InvalidOperationException($"JNI: {m.Key} does not return an object.");
            }
            return Vm.NewLocal((JObject?)Vm.Call(Vm.Deref(obj), m.Key));
        }
    }

    /// <summary>
    /// Makes the delegates Java calls back through; no Java code here calls back into managed code, so the
    /// delegate is used as it is.
    /// </summary>
    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg;
        }
    }

    /// <summary>
    /// A java.util.ArrayList seen as an IList; its items come back as their bound peers.
    /// </summary>
    [Register("java/util/ArrayList", DoNotGenerateAcw = true)]
    public class JavaList : Java.Lang.Object, IList
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/util/ArrayList", typeof(JavaList));

        public JavaList(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override JniPeerMembers JniPeerMembers => _members;

        protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

        protected override Type ThresholdType => _members.ManagedPeerType;

        public static IList? FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            return GetObject<JavaList>(handle, transfer);
        }

        /// <summary>
        /// A local reference to a Java list with the items of list (a new ArrayList unless it is one already).
        /// </summary>
        public static IntPtr ToLocalJniHandle(IList? list)
        {
            if (list == null || list is JavaList)
            {
                return JNIEnv.ToLocalJniHandle((JavaList?)list);
            }
            var copy = Vm.New("java/util/ArrayList");
            foreach (var item in list)
            {
                Vm.Items(copy).Add(Vm.Deref(((IJavaObject?)item)?.Handle ?? IntPtr.Zero));
            }
            return Vm.NewLocal(copy);
        }

        public unsafe int Count => _members.InstanceMethods.InvokeVirtualInt32Method("size.()I", this, null);

        public unsafe object? this[int index]
        {
            get
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(index);
                var item = _members.InstanceMethods.InvokeVirtualObjectMethod("get.(I)Ljava/lang/Object;", this, args);
                return GetObject<Java.Lang.Object>(item.Handle, JniHandleOwnership.TransferLocalRef);
            }
            set => throw new NotSupportedException("ArrayList.set is not bound here.");
        }

        public unsafe int Add(object? value)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(((IJavaObject?)value)?.Handle ?? IntPtr.Zero);
            _members.InstanceMethods.InvokeVirtualBooleanMethod("add.(Ljava/lang/Object;)Z", this, args);
            return Count - 1;
        }

        public bool Contains(object? value)
        {
            return IndexOf(value) >= 0;
        }

        public int IndexOf(object? value)
        {
            for (var i = 0; i < Count; i++)
            {
                if (Equals(this[i], value))
                {
                    return i;
                }
            }
            return -1;
        }

        public void CopyTo(Array array, int index)
        {
            for (var i = 0; i < Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        public void Clear() => throw new NotSupportedException("ArrayList.clear is not bound here.");

        public void Insert(int index, object? value) => throw new NotSupportedException("ArrayList.add(int, Object) is not bound here.");

        public void Remove(object? value) => throw new NotSupportedException("ArrayList.remove is not bound here.");

        public void RemoveAt(int index) => throw new NotSupportedException("ArrayList.remove is not bound here.");

        public bool IsFixedSize => false;

        public bool IsReadOnly => false;

        public bool IsSynchronized => false;

        public object SyncRoot => this;
    }
}
