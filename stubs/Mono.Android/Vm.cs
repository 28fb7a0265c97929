// Stand-in of the Android runtime (the Java VM under Mono.Android): Java classes, objects and the JNI local and
// global references that stand for them, so that the handles the binding passes around point at real objects.
// Also the runtime's own Java classes the card-scan library uses (String, ArrayList, Bitmap, Context, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Java.Interop;

namespace Android.Runtime
{
    /// <summary>
    /// A Java class: its name, superclass, interfaces, methods and fields keyed by the binding's "name.signature".
    /// </summary>
    internal sealed class JClass
    {
        public readonly string Name;
        public readonly JClass? Super;
        public readonly JClass[] Interfaces;
        public readonly bool IsAbstract;
        public readonly Dictionary<string, JMethod> Methods = new Dictionary<string, JMethod>();
        public readonly Dictionary<string, bool> Fields = new Dictionary<string, bool>();
        public readonly Dictionary<string, object?> Statics = new Dictionary<string, object?>();
        public IntPtr Ref;

        public JClass(string name, JClass? super, JClass[] interfaces, bool isAbstract)
        {
            Name = name;
            Super = super;
            Interfaces = interfaces;
            IsAbstract = isAbstract;
        }

        /// <summary>
        /// Declares an instance method; a null body makes it abstract.
        /// </summary>
        public JClass Method(string key, Func<JObject?, object?[], object?>? body)
        {
            Methods[key] = new JMethod(key, false, body);
            return this;
        }

        public JClass StaticMethod(string key, Func<JObject?, object?[], object?> body)
        {
            Methods[key] = new JMethod(key, true, body);
            return this;
        }

        public JClass Field(string key)
        {
            Fields[key] = false;
            return this;
        }

        public JClass StaticField(string key, object? value)
        {
            Fields[key] = true;
            Statics[key] = value;
            return this;
        }

        public IEnumerable<JClass> Chain()
        {
            for (var c = this; c != null; c = c.Super)
            {
                yield return c;
            }
        }

        public bool IsAssignableTo(JClass other)
        {
            return Chain().Any(c => c == other || c.Interfaces.Any(i => i.IsAssignableTo(other)));
        }

        /// <summary>
        /// Resolves a method as the JVM does: this class, its superclasses, then the interfaces (abstract there).
        /// </summary>
        public JMethod? FindMethod(string key)
        {
            foreach (var c in Chain())
            {
                if (c.Methods.TryGetValue(key, out var m))
                {
                    return m;
                }
            }
            return Chain().SelectMany(c => c.Interfaces).Select(i => i.FindMethod(key)).FirstOrDefault(m => m != null);
        }
    }

    /// <summary>
    /// A Java method: its key, parameter kinds and return kind (from the signature) and its body.
    /// </summary>
    internal sealed class JMethod
    {
        public readonly string Key;
        public readonly bool IsStatic;
        public readonly char[] Parameters;
        public readonly char Return;
        public readonly Func<JObject?, object?[], object?>? Body;

        public JMethod(string key, bool isStatic, Func<JObject?, object?[], object?>? body)
        {
            Key = key;
            IsStatic = isStatic;
            Body = body;
            var signature = key.Substring(key.IndexOf('.') + 1);
            Parameters = Vm.ParameterKinds(signature);
            Return = Vm.Kind(signature.Substring(signature.IndexOf(')') + 1));
        }
    }

    /// <summary>
    /// A Java object: its class, its instance fields, and the native state of runtime classes (a string's text, a
    /// list's items, a bitmap's pixels, a buffer's bytes, a class object's class).
    /// </summary>
    internal sealed class JObject
    {
        public readonly JClass Class;
        public readonly Dictionary<string, object?> Fields = new Dictionary<string, object?>();
        public object? Native;

        public JObject(JClass cls)
        {
            Class = cls;
            foreach (var field in cls.Chain().SelectMany(c => c.Fields).Where(f => !f.Value))
            {
                Fields[field.Key] = Vm.DefaultValue(Vm.Kind(field.Key.Substring(field.Key.IndexOf('.') + 1)));
            }
        }
    }

    /// <summary>
    /// A bitmap's pixels, ARGB row by row.
    /// </summary>
    internal sealed class Pixels
    {
        public int Width;
        public int Height;
        public int[] Argb = Array.Empty<int>();
    }

    /// <summary>
    /// The VM: class table, references (each handle is a distinct local or global reference), managed peers.
    /// </summary>
    internal static class Vm
    {
        private sealed class Reference
        {
            public JObject Target = null!;
            public bool Global;
            public int Thread;
        }

        private static readonly object Gate = new object();
        private static readonly Dictionary<IntPtr, Reference> references = new Dictionary<IntPtr, Reference>();
        private static readonly Dictionary<JObject, Java.Lang.Object> peers = new Dictionary<JObject, Java.Lang.Object>();
        private static readonly Dictionary<string, JClass> classes = new Dictionary<string, JClass>();
        private static readonly Dictionary<Type, JClass> managedSubclasses = new Dictionary<Type, JClass>();
        private static readonly List<JMethod> methodIds = new List<JMethod>();
        private static long nextHandle = 0x1000;
        private static JObject? application;

        [ThreadStatic]
        private static int localCount;

        /// <summary>
        /// The app's raw resources: id to file name under res/raw (the libraries register theirs).
        /// </summary>
        public static readonly Dictionary<int, string> RawResources = new Dictionary<int, string>();

        static Vm()
        {
            Define("java/lang/Object", null);
            Define("java/lang/Class");
            Define("java/lang/String");
            Define("java/lang/Comparable", null, isAbstract: true).Method("compareTo.(Ljava/lang/Object;)I", null);
            Define("java/util/ArrayList")
                .Method("<init>.()V", (self, a) => self!.Native = new List<object?>())
                .Method("size.()I", (self, a) => Items(self!).Count)
                .Method("get.(I)Ljava/lang/Object;", (self, a) => Get(Items(self!), (int)a[0]!))
                .Method("add.(Ljava/lang/Object;)Z", (self, a) =>
                {
                    Items(self!).Add(a[0]);
                    return true;
                });
            Define("java/nio/MappedByteBuffer", isAbstract: true).Method("capacity.()I", (self, a) => ((byte[])self!.Native!).Length);
            Define("java/nio/DirectByteBuffer", "java/nio/MappedByteBuffer");
            Define("android/graphics/Bitmap");
            Define("android/content/res/Resources");
            Define("android/content/Context", isAbstract: true).Method("getResources.()Landroid/content/res/Resources;", null);
            Define("android/app/Application", "android/content/Context")
                .Field("mResources.Landroid/content/res/Resources;")
                .Method("getResources.()Landroid/content/res/Resources;", (self, a) => self!.Fields["mResources.Landroid/content/res/Resources;"]);
            CardscanLibrary.Define();
            StandIns.Camera.Define();
        }

        public static JClass Define(string name, string? super = "java/lang/Object", bool isAbstract = false, params string[] interfaces)
        {
            var cls = new JClass(name, super == null ? null : classes[super], interfaces.Select(i => classes[i]).ToArray(), isAbstract);
            classes[name] = cls;
            return cls;
        }

        public static JClass FindClass(string name)
        {
            return classes.TryGetValue(name, out var cls) ? cls : throw Throw("java/lang/NoClassDefFoundError", name);
        }

        /// <summary>
        /// The Java class that stands for a managed subclass of a bound class (its Java Callable Wrapper).
        /// </summary>
        public static JClass ManagedSubclass(Type type, JClass super)
        {
            lock (Gate)
            {
                if (!managedSubclasses.TryGetValue(type, out var cls))
                {
                    cls = new JClass("crc64/" + type.FullName!.Replace('.', '/'), super, Array.Empty<JClass>(), false);
                    managedSubclasses[type] = cls;
                }
                return cls;
            }
        }

        /// <summary>
        /// Makes the runtime's Java exception, to be thrown; it surfaces as a managed Java.Lang.Throwable.
        /// </summary>
        public static Java.Lang.Throwable Throw(string cls, string? message)
        {
            return new Java.Lang.Throwable(cls.Replace('/', '.'), message);
        }

        // References

        public static IntPtr NewLocal(JObject? target)
        {
            return target == null ? IntPtr.Zero : NewReference(target, false);
        }

        public static IntPtr NewGlobal(JObject? target)
        {
            return target == null ? IntPtr.Zero : NewReference(target, true);
        }

        private static IntPtr NewReference(JObject target, bool global)
        {
            lock (Gate)
            {
                var handle = new IntPtr(nextHandle += 8);
                references[handle] = new Reference { Target = target, Global = global, Thread = Environment.CurrentManagedThreadId };
                if (!global)
                {
                    localCount++;
                }
                return handle;
            }
        }

        public static JObject? Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (Gate)
            {
                return references.TryGetValue(handle, out var r) ? r.Target : throw new InvalidOperationException($"JNI: 0x{handle.ToInt64():x} is not a live reference.");
            }
        }

        public static void DeleteLocal(IntPtr handle)
        {
            Delete(handle, false);
        }

        public static void DeleteGlobal(IntPtr handle)
        {
            Delete(handle, true);
        }

        private static void Delete(IntPtr handle, bool global)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            lock (Gate)
            {
                if (!references.TryGetValue(handle, out var r) || r.Global != global)
                {
                    throw new InvalidOperationException($"JNI: 0x{handle.ToInt64():x} is not a live {(global ? "global" : "local")} reference.");
                }
                if (!global && r.Thread != Environment.CurrentManagedThreadId)
                {
                    throw new InvalidOperationException("JNI: a local reference is deleted on another thread.");
                }
                references.Remove(handle);
                if (!global)
                {
                    localCount--;
                }
            }
        }

        /// <summary>
        /// Lets go of a reference handed over with the given ownership.
        /// </summary>
        public static void Release(IntPtr handle, JniHandleOwnership transfer)
        {
            if ((transfer & JniHandleOwnership.TransferLocalRef) != 0)
            {
                DeleteLocal(handle);
            }
            else if ((transfer & JniHandleOwnership.TransferGlobalRef) != 0)
            {
                DeleteGlobal(handle);
            }
        }

        /// <summary>
        /// The live local references of the calling thread.
        /// </summary>
        public static int LocalCount => localCount;

        /// <summary>
        /// The one global reference to a class object, as the binding's peer members hold it.
        /// </summary>
        public static IntPtr ClassRef(JClass cls)
        {
            lock (Gate)
            {
                if (cls.Ref == IntPtr.Zero)
                {
                    cls.Ref = NewReference(new JObject(classes["java/lang/Class"]) { Native = cls }, true);
                }
                return cls.Ref;
            }
        }

        public static JClass ClassOf(IntPtr classHandle)
        {
            return Deref(classHandle)?.Native as JClass ?? throw new InvalidOperationException("JNI: not a class reference.");
        }

        // Peers

        public static Java.Lang.Object? PeerOf(JObject target)
        {
            lock (Gate)
            {
                return peers.TryGetValue(target, out var peer) ? peer : null;
            }
        }

        public static void RegisterPeer(JObject target, Java.Lang.Object peer)
        {
            lock (Gate)
            {
                peers[target] = peer;
            }
        }

        public static void UnregisterPeer(JObject target, Java.Lang.Object peer)
        {
            lock (Gate)
            {
                if (peers.TryGetValue(target, out var current) && current == peer)
                {
                    peers.Remove(target);
                }
            }
        }

        /// <summary>
        /// The Java object behind a managed peer the binding passes as "this".
        /// </summary>
        public static JObject Self(IJavaPeerable self)
        {
            return Deref(self.PeerReference.Handle) ?? throw Throw("java/lang/NullPointerException", "this");
        }

        // Objects, methods and fields

        public static JObject Allocate(JClass cls)
        {
            if (cls.IsAbstract)
            {
                throw Throw("java/lang/InstantiationException", cls.Name);
            }
            return new JObject(cls);
        }

        /// <summary>
        /// Allocates an object and runs its no-argument constructor.
        /// </summary>
        public static JObject New(string cls)
        {
            var target = Allocate(FindClass(cls));
            Init(target.Class, target, "<init>.()V", Array.Empty<object?>());
            return target;
        }

        /// <summary>
        /// Runs a constructor of cls on target non-virtually; a class that declares none has Java's default one,
        /// which runs its superclass's.
        /// </summary>
        public static void Init(JClass cls, JObject target, string key, object?[] args)
        {
            if (cls.Methods.TryGetValue(key, out var ctor))
            {
                Invoke(ctor, target, args);
            }
            else if (key == "<init>.()V" && !cls.Methods.Keys.Any(k => k.StartsWith("<init>.")))
            {
                if (cls.Super != null)
                {
                    Init(cls.Super, target, key, args);
                }
            }
            else
            {
                throw Throw("java/lang/NoSuchMethodError", cls.Name + "." + key);
            }
        }

        /// <summary>
        /// Resolves a method as GetMethodID/GetStaticMethodID do, checking the kind of value the caller expects.
        /// </summary>
        public static JMethod Method(JClass cls, string key, bool isStatic, char returns)
        {
            var m = cls.FindMethod(key);
            if (m == null || m.IsStatic != isStatic)
            {
                throw Throw("java/lang/NoSuchMethodError", cls.Name + "." + key);
            }
            if (m.Return != returns)
            {
                throw new InvalidOperationException($"JNI: {key} returns '{m.Return}', called for '{returns}'.");
            }
            return m;
        }

        public static object? Invoke(JMethod m, JObject? target, object?[] args)
        {
            if (m.Body == null)
            {
                throw Throw("java/lang/AbstractMethodError", m.Key);
            }
            return m.Body(target, args);
        }

        /// <summary>
        /// A virtual call between Java objects.
        /// </summary>
        public static object? Call(JObject? target, string key, params object?[] args)
        {
            if (target == null)
            {
                throw Throw("java/lang/NullPointerException", "Attempt to invoke " + key + " on a null object reference");
            }
            return Invoke(Method(target.Class, key, false, Kind(key.Substring(key.IndexOf(')') + 1))), target, args);
        }

        /// <summary>
        /// Reads as many argument slots as the signature has parameters, as JNI does.
        /// </summary>
        public static unsafe object?[] ReadArgs(char[] kinds, JniArgumentValue* args)
        {
            var values = new object?[kinds.Length];
            for (var i = 0; i < kinds.Length; i++)
            {
                switch (kinds[i])
                {
                    case 'I':
                        values[i] = args[i].Int32;
                        break;
                    case 'L':
                        values[i] = Deref(args[i].Handle);
                        break;
                    default:
                        throw new NotSupportedException($"JNI: argument kind '{kinds[i]}'.");
                }
            }
            return values;
        }

        /// <summary>
        /// Finds a field as GetFieldID/GetStaticFieldID do and checks it against the accessor's kind.
        /// </summary>
        public static JClass FieldOwner(JClass cls, string key, bool isStatic, char kind)
        {
            var owner = cls.Chain().FirstOrDefault(c => c.Fields.TryGetValue(key, out var s) && s == isStatic)
                ?? throw Throw("java/lang/NoSuchFieldError", cls.Name + "." + key);
            var declared = Kind(key.Substring(key.IndexOf('.') + 1));
            if (declared != kind)
            {
                throw new InvalidOperationException($"JNI: field {key} is of kind '{declared}', accessed as '{kind}'.");
            }
            return owner;
        }

        public static int MethodId(JMethod m)
        {
            lock (Gate)
            {
                methodIds.Add(m);
                return methodIds.Count;
            }
        }

        public static JMethod MethodOfId(IntPtr id)
        {
            lock (Gate)
            {
                return methodIds[id.ToInt32() - 1];
            }
        }

        // Signatures: 'Z', 'I', ... for primitives, 'L' for every reference (objects and arrays), 'V' for void.

        public static char Kind(string type)
        {
            return type[0] == '[' ? 'L' : type[0];
        }

        public static char[] ParameterKinds(string signature)
        {
            var kinds = new List<char>();
            for (var i = 1; signature[i] != ')'; i++)
            {
                kinds.Add(Kind(signature.Substring(i)));
                while (signature[i] == '[')
                {
                    i++;
                }
                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }
            }
            return kinds.ToArray();
        }

        public static object? DefaultValue(char kind)
        {
            return kind == 'Z' ? false : kind == 'I' ? (object)0 : null;
        }

        // Runtime classes

        public static JObject NewString(string text)
        {
            return new JObject(classes["java/lang/String"]) { Native = text };
        }

        public static List<object?> Items(JObject list)
        {
            return (List<object?>)list.Native!;
        }

        private static object? Get(List<object?> items, int index)
        {
            return index >= 0 && index < items.Count ? items[index] : throw Throw("java/lang/IndexOutOfBoundsException", $"Index: {index}, Size: {items.Count}");
        }

        public static JObject NewBitmap(Pixels pixels)
        {
            return new JObject(classes["android/graphics/Bitmap"]) { Native = pixels };
        }

        public static JObject NewBuffer(byte[] bytes)
        {
            return new JObject(classes["java/nio/DirectByteBuffer"]) { Native = bytes };
        }

        /// <summary>
        /// The process's Application object, whose resources are the files under res/raw beside this assembly.
        /// </summary>
        public static JObject Application
        {
            get
            {
                lock (Gate)
                {
                    if (application == null)
                    {
                        var resources = new JObject(classes["android/content/res/Resources"]) { Native = Path.Combine(AppContext.BaseDirectory, "res", "raw") };
                        application = new JObject(classes["android/app/Application"]);
                        application.Fields["mResources.Landroid/content/res/Resources;"] = resources;
                    }
                    return application;
                }
            }
        }

        /// <summary>
        /// Resources.openRawResource: the bytes of a raw resource.
        /// </summary>
        public static byte[] ReadRawResource(JObject resources, int id)
        {
            if (!RawResources.TryGetValue(id, out var name))
            {
                throw Throw("android/content/res/Resources$NotFoundException", $"Resource ID #0x{id:x}");
            }
            return File.ReadAllBytes(Path.Combine((string)resources.Native!, name));
        }
    }
}
