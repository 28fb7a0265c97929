// Stand-in of the Android runtime: the Java.Interop members the binding calls (JniPeerMembers with its field and
// method accessors, JniType, JniObjectReference, JniArgumentValue, IJavaPeerable), dispatching into the VM stand-in.
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Interop
{
    /// <summary>
    /// A managed peer of a Java object.
    /// </summary>
    public interface IJavaPeerable
    {
        JniPeerMembers JniPeerMembers { get; }

        JniObjectReference PeerReference { get; }
    }

    /// <summary>
    /// A JNI reference.
    /// </summary>
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    /// <summary>
    /// One JNI argument slot (jvalue).
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)]
        private readonly IntPtr l;

        [FieldOffset(0)]
        private readonly int i;

        public JniArgumentValue(IntPtr value)
        {
            i = 0;
            l = value;
        }

        public JniArgumentValue(int value)
        {
            l = IntPtr.Zero;
            i = value;
        }

        internal IntPtr Handle => l;

        internal int Int32 => i;
    }

    /// <summary>
    /// A Java class, held through a global reference.
    /// </summary>
    public sealed class JniType
    {
        internal JniType(JClass cls)
        {
            Class = cls;
            PeerReference = new JniObjectReference(Vm.ClassRef(cls));
        }

        internal JClass Class { get; }

        public JniObjectReference PeerReference { get; }
    }

    /// <summary>
    /// The members of one bound Java class, reached by their "name.signature" strings.
    /// </summary>
    public class JniPeerMembers
    {
        private JniType? jniPeerType;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            StaticFields = new JniStaticFields(this);
            InstanceFields = new JniInstanceFields(this);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        /// <summary>
        /// The Java class, resolved on first use.
        /// </summary>
        public JniType JniPeerType => jniPeerType ?? (jniPeerType = new JniType(Vm.FindClass(JniPeerTypeName)));

        public JniStaticFields StaticFields { get; }

        public JniInstanceFields InstanceFields { get; }

        public JniInstanceMethods InstanceMethods { get; }

        public JniStaticMethods StaticMethods { get; }

        /// <summary>
        /// Whether a call on value dispatches on its Java class.
        /// </summary>
        internal virtual bool UsesVirtualDispatch(IJavaPeerable value)
        {
            // Always true in this base class, so every virtual call here dispatches on the
            // object's Java class. Java.Interop's own JniPeerMembers decides instead: it
            // dispatches virtually only when the peer's runtime type is the declaring type, no
            // declaring type is given, or the peer's type is its members' ManagedPeerType.
            return true;
        }

        /// <summary>
        /// The class a non-virtual call on value runs in.
        /// </summary>
        internal virtual JClass NonVirtualClass(IJavaPeerable value)
        {
            return JniPeerType.Class;
        }

        public sealed class JniStaticFields
        {
            private readonly JniPeerMembers members;

            internal JniStaticFields(JniPeerMembers members)
            {
                this.members = members;
            }

            public bool GetBooleanValue(string encodedMember)
            {
                var owner = Vm.FieldOwner(members.JniPeerType.Class, encodedMember, true, 'Z');
                return (bool)owner.Statics[encodedMember]!;
            }

            public void SetValue(string encodedMember, bool value)
            {
                var owner = Vm.FieldOwner(members.JniPeerType.Class, encodedMember, true, 'Z');
                owner.Statics[encodedMember] = value;
            }
        }

        public sealed class JniInstanceFields
        {
            private readonly JniPeerMembers members;

            internal JniInstanceFields(JniPeerMembers members)
            {
                this.members = members;
            }

            public JniObjectReference GetObjectValue(string encodedMember, IJavaPeerable self)
            {
                return new JniObjectReference(Vm.NewLocal((JObject?)Get(encodedMember, self, 'L')));
            }

            public int GetInt32Value(string encodedMember, IJavaPeerable self)
            {
                return (int)Get(encodedMember, self, 'I')!;
            }

            public void SetValue(string encodedMember, IJavaPeerable self, JniObjectReference value)
            {
                Set(encodedMember, self, 'L', Vm.Deref(value.Handle));
            }

            public void SetValue(string encodedMember, IJavaPeerable self, int value)
            {
                Set(encodedMember, self, 'I', value);
            }

            private object? Get(string encodedMember, IJavaPeerable self, char kind)
            {
                var target = Vm.Self(self);
                Vm.FieldOwner(members.JniPeerType.Class, encodedMember, false, kind);
                return target.Fields[encodedMember];
            }

            private void Set(string encodedMember, IJavaPeerable self, char kind, object? value)
            {
                var target = Vm.Self(self);
                Vm.FieldOwner(members.JniPeerType.Class, encodedMember, false, kind);
                target.Fields[encodedMember] = value;
            }
        }

        public sealed class JniInstanceMethods
        {
            private readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            /// <summary>
            /// Allocates the Java object: of this class, or for a managed subclass, of the class standing for it.
            /// </summary>
            public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
            {
                var cls = declaringType == members.ManagedPeerType ? members.JniPeerType.Class : Vm.ManagedSubclass(declaringType, members.JniPeerType.Class);
                return new JniObjectReference(Vm.NewLocal(Vm.Allocate(cls)));
            }

            /// <summary>
            /// Runs this class's Java constructor non-virtually on the allocated object.
            /// </summary>
            public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
            {
                var key = "<init>." + constructorSignature;
                Vm.Init(members.JniPeerType.Class, Vm.Self(self), key, Vm.ReadArgs(Vm.ParameterKinds(constructorSignature), parameters));
            }

            public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
            {
                return new JniObjectReference(Vm.NewLocal((JObject?)Invoke(encodedMember, self, parameters, 'L', members.UsesVirtualDispatch(self))));
            }

            public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
            {
                return new JniObjectReference(Vm.NewLocal((JObject?)Invoke(encodedMember, self, parameters, 'L', true)));
            }

            public unsafe int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
            {
                return (int)Invoke(encodedMember, self, parameters, 'I', members.UsesVirtualDispatch(self))!;
            }

            public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
            {
                return (bool)Invoke(encodedMember, self, parameters, 'Z', members.UsesVirtualDispatch(self))!;
            }

            private unsafe object? Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters, char returns, bool isVirtual)
            {
                var target = Vm.Self(self);
                var declared = Vm.Method(members.JniPeerType.Class, encodedMember, false, returns);
                var cls = isVirtual ? target.Class : members.NonVirtualClass(self);
                return Vm.Invoke(cls.FindMethod(encodedMember) ?? declared, target, Vm.ReadArgs(declared.Parameters, parameters));
            }
        }

        public sealed class JniStaticMethods
        {
            private readonly JniPeerMembers members;

            internal JniStaticMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters)
            {
                var m = Vm.Method(members.JniPeerType.Class, encodedMember, true, 'L');
                return new JniObjectReference(Vm.NewLocal((JObject?)Vm.Invoke(m, null, Vm.ReadArgs(m.Parameters, parameters))));
            }
        }
    }

    /// <summary>
    /// The calling thread's JNI environment.
    /// </summary>
    public static class JniEnvironment
    {
        /// <summary>
        /// The live local references of this thread.
        /// </summary>
        public static int LocalReferenceCount => Vm.LocalCount;
    }
}
