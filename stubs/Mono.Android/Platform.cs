// Stand-in of the Android runtime: the platform bindings of Mono.Android the card-scan binding names
// (Android.Graphics.Bitmap, Android.Content.Context, Android.App.Application, Java.Nio.MappedByteBuffer).
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Graphics
{
    /// <summary>
    /// android.graphics.Bitmap: a camera frame.
    /// </summary>
    [Register("android/graphics/Bitmap", DoNotGenerateAcw = true)]
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// android.content.Context: gives the app's resources.
    /// </summary>
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace Android.App
{
    /// <summary>
    /// android.app.Application.
    /// </summary>
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : Android.Content.Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The application's context, whose resources hold the card-scan models.
        /// </summary>
        public static Android.Content.Context Context => GetObject<Android.Content.Context>(Vm.NewLocal(Vm.Application), JniHandleOwnership.TransferLocalRef)!;
    }
}

namespace Java.Nio
{
    /// <summary>
    /// java.nio.MappedByteBuffer: a loaded model.
    /// </summary>
    [Register("java/nio/MappedByteBuffer", DoNotGenerateAcw = true)]
    public abstract class MappedByteBuffer : Java.Lang.Object
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/nio/MappedByteBuffer", typeof(MappedByteBuffer));

        protected MappedByteBuffer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override JniPeerMembers JniPeerMembers => _members;

        protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

        protected override Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The size of the buffer in bytes.
        /// </summary>
        public unsafe int Capacity()
        {
            return _members.InstanceMethods.InvokeVirtualInt32Method("capacity.()I", this, null);
        }
    }

    [Register("java/nio/MappedByteBuffer", DoNotGenerateAcw = true)]
    internal class MappedByteBufferInvoker : MappedByteBuffer
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/nio/MappedByteBuffer", typeof(MappedByteBufferInvoker));

        public MappedByteBufferInvoker(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override JniPeerMembers JniPeerMembers => _members;

        protected override Type ThresholdType => _members.ManagedPeerType;
    }
}
