/*
 * Wraps a Java class whose methods load model data as memory-mapped buffers, given an Android
 * Context and, for LoadModelFromResource, an int resource id. LoadFindFourFile and
 * LoadRecognizeDigitsFile are abstract, so a managed subclass supplies them, and Java reaches them
 * through the cached delegates and n_ callbacks named in their Register attributes.
 * LoadModelFromResource calls the Java method with virtual dispatch, and Java calls to it on a
 * managed subclass enter through its own n_ callback. SharedInstance reads an instance from a
 * static Java method, and the constructor creates a Java object only when none is attached yet.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/ModelFactory", DoNotGenerateAcw=true)]
	public abstract class ModelFactory : global::Java.Lang.Object {
		/// <summary>
		/// Every method, constructor and static call below resolves its JNI id through this table,
		/// using the name-plus-signature string it is given.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/ModelFactory", typeof (ModelFactory));

		/// <summary>
		/// Filled on the first request and reused, so Java's registration of loadFindFourFile
		/// always gets the same delegate.
		/// </summary>
		static Delegate? cb_loadFindFourFile_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetLoadFindFourFile_Landroid_content_Context_Handler ()
		{
			if (cb_loadFindFourFile_Landroid_content_Context_ == null)
				cb_loadFindFourFile_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_LoadFindFourFile_Landroid_content_Context_);
			return cb_loadFindFourFile_Landroid_content_Context_;
		}

		/// <summary>
		/// Java passes this and the Context as borrowed references (DoNotTransfer), so neither is
		/// freed here; the buffer the managed override returns is passed back to Java as a new
		/// local reference.
		/// </summary>
		static IntPtr n_LoadFindFourFile_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.ModelFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LoadFindFourFile (p0));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='loadFindFourFile' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("loadFindFourFile", "(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", "GetLoadFindFourFile_Landroid_content_Context_Handler")]
		public abstract Java.Nio.MappedByteBuffer? LoadFindFourFile (global::Android.Content.Context? p0);

		static Delegate? cb_loadModelFromResource_Landroid_content_Context_I;
#pragma warning disable 0169
		static Delegate GetLoadModelFromResource_Landroid_content_Context_IHandler ()
		{
			if (cb_loadModelFromResource_Landroid_content_Context_I == null)
				cb_loadModelFromResource_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int, IntPtr>) n_LoadModelFromResource_Landroid_content_Context_I);
			return cb_loadModelFromResource_Landroid_content_Context_I;
		}

		/// <summary>
		/// Follows the same path as the loadFindFourFile callback, except that the int resource id
		/// passes straight through as a primitive.
		/// </summary>
		static IntPtr n_LoadModelFromResource_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_context, int resource)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.ModelFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LoadModelFromResource (context, resource));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='loadModelFromResource' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
		[Register ("loadModelFromResource", "(Landroid/content/Context;I)Ljava/nio/MappedByteBuffer;", "GetLoadModelFromResource_Landroid_content_Context_IHandler")]
		public unsafe virtual Java.Nio.MappedByteBuffer LoadModelFromResource (global::Android.Content.Context? context, int resource)
		{
			try {
				// Two stack slots in the order of the Java signature: the context handle, zero
				// when null, then the resource id.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
				__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue (resource);
				// With virtual dispatch, an override of loadModelFromResource in a subclass runs
				// in place of the base Java body.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("loadModelFromResource.(Landroid/content/Context;I)Ljava/nio/MappedByteBuffer;", this, __args);
				// The wrapper takes over the returned local reference through TransferLocalRef and
				// frees it itself.
				return global::Java.Lang.Object.GetObject<Java.Nio.MappedByteBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed context reachable until the Java call returns, so its handle
				// cannot be finalized while Java still uses it.
				GC.KeepAlive (context);
			}
		}

		static Delegate? cb_loadRecognizeDigitsFile_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetLoadRecognizeDigitsFile_Landroid_content_Context_Handler ()
		{
			if (cb_loadRecognizeDigitsFile_Landroid_content_Context_ == null)
				cb_loadRecognizeDigitsFile_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_LoadRecognizeDigitsFile_Landroid_content_Context_);
			return cb_loadRecognizeDigitsFile_Landroid_content_Context_;
		}

		static IntPtr n_LoadRecognizeDigitsFile_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.ModelFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LoadRecognizeDigitsFile (p0));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='loadRecognizeDigitsFile' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("loadRecognizeDigitsFile", "(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", "GetLoadRecognizeDigitsFile_Landroid_content_Context_Handler")]
		public abstract Java.Nio.MappedByteBuffer? LoadRecognizeDigitsFile (global::Android.Content.Context? p0);

		/// <summary>
		/// Returns the Java class handle from the member table and hides the inherited member of
		/// the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer tells the base how to treat the reference it is
		/// given.
		/// </summary>
		protected ModelFactory (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/constructor[@name='ModelFactory' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe ModelFactory () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer is already attached, so no second Java object is
			// made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Passing the runtime type lets a managed subclass be created through its own Java
				// class; SetHandle takes over the new local reference before FinishCreateInstance
				// completes construction.
				var o = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		public static new unsafe global::Com.Galritor.Cardscan.Base.ModelFactory? SharedInstance {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='getSharedInstance' and count(parameter)=0]"
			[Register ("getSharedInstance", "()Lcom/galritor/cardscan/base/ModelFactory;", "")]
			get {
				// Static call with no arguments; a null Java result yields null, and otherwise the
				// wrapper owns the returned reference.
				const string __id = "getSharedInstance.()Lcom/galritor/cardscan/base/ModelFactory;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					return global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.ModelFactory> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}
	}
}
