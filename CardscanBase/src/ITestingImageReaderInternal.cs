/*
 * Lets .NET code and Java exchange an object that hands out Android bitmaps one at a time through
 * NextImage. When such a Java object reaches managed code it is wrapped in
 * ITestingImageReaderInternalInvoker, which checks its type and then calls the Java method on the
 * wrapped handle. When Java calls nextImage on a managed implementation, the Register attribute
 * leads the runtime to GetNextImageHandler, whose cached delegate enters n_NextImage and then the
 * managed NextImage. The invoker holds a global reference to the object's runtime class from
 * construction until Dispose.
 */
using System;
using System.ComponentModel;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galritor.cardscan.base']/interface[@name='TestingImageReaderInternal']"
	[Register ("com/galritor/cardscan/base/TestingImageReaderInternal", "", "Com.Galritor.Cardscan.Base.ITestingImageReaderInternalInvoker")]
	public interface ITestingImageReaderInternal : IJavaObject {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/interface[@name='TestingImageReaderInternal']/method[@name='nextImage' and count(parameter)=0]"
		[Register ("nextImage", "()Landroid/graphics/Bitmap;", "GetNextImageHandler:Com.Galritor.Cardscan.Base.ITestingImageReaderInternalInvoker, CardscanBase")]
		Android.Graphics.Bitmap? NextImage ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galritor.cardscan.base']/interface[@name='TestingImageReaderInternal']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/TestingImageReaderInternal", DoNotGenerateAcw=true)]
	internal class ITestingImageReaderInternalInvoker : global::Java.Lang.Object, ITestingImageReaderInternal {

		/// <summary>
		/// Member table keyed by the Java interface name; java_class_ref reads the interface class
		/// from it for the type check in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/TestingImageReaderInternal", typeof (ITestingImageReaderInternalInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Global reference to the wrapped object's concrete class, created in the constructor and
		/// set back to IntPtr.Zero in Dispose; NextImage resolves its method id against it.
		/// </summary>
		IntPtr class_ref;

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public override JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static ITestingImageReaderInternal? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ITestingImageReaderInternal> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor takes the handle, so a Java object that does not
		/// implement the interface is rejected with InvalidCastException.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException ("Unable to convert instance of type '" + JNIEnv.GetClassNameFromInstance (handle) + "' to type 'com.galritor.cardscan.base.TestingImageReaderInternal'.");
			return handle;
		}

		public ITestingImageReaderInternalInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass gives a local reference valid only in the current JNI frame;
			// promoting it to a global one and deleting the local keeps the class usable on later
			// calls.
			IntPtr local_ref  = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Zeroing class_ref after the delete makes a repeated Dispose skip the release.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		static Delegate cb_nextImage;
		#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI-callable delegate on the first request and caches it in the static field
		/// for every later registration.
		/// </summary>
		static Delegate GetNextImageHandler ()
		{
			if (cb_nextImage == null)
				cb_nextImage = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_NextImage);
			return cb_nextImage;
		}

		/// <summary>
		/// The this handle is borrowed, so nothing is released here; the returned bitmap becomes a
		/// new local reference owned by the Java caller.
		/// </summary>
		static IntPtr n_NextImage (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.ITestingImageReaderInternal> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).NextImage ());
		}
		#pragma warning restore 0169

		IntPtr id_nextImage;
		public unsafe global::Android.Graphics.Bitmap? NextImage ()
		{
			// The method id is looked up once per invoker and reused on later calls.
			if (id_nextImage == IntPtr.Zero)
				id_nextImage = JNIEnv.GetMethodID (class_ref, "nextImage", "()Landroid/graphics/Bitmap;");
			// TransferLocalRef gives the returned local reference to the wrapper, which frees it;
			// a null Java result yields null.
			return global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (JNIEnv.CallObjectMethod (Handle, id_nextImage), JniHandleOwnership.TransferLocalRef);
		}

	}

}
