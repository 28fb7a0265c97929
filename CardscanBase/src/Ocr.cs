/*
 * Wraps a Java Ocr class whose Predict takes an Android bitmap and a Context and returns a Java
 * string, converted to a .NET string. The properties read and write the Java object's fields
 * directly: UseGpu is a static boolean, while DigitBoxes, Expiry and ExpiryBox are instance fields
 * fetched anew on every access rather than cached. A managed subclass may override Predict, and
 * Java calls then reach it through the cached delegate and n_Predict callback named in its
 * Register attribute. The parameterless constructor creates a Java object only when no handle is
 * already attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='Ocr']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/Ocr", DoNotGenerateAcw=true)]
	public class Ocr : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/Ocr", typeof (Ocr));

		[global::Android.Runtime.Register ("USE_GPU")]
		public static bool UseGpu {
			get {
				// The field key is the name plus the JNI type code Z for boolean; being a Java
				// static field, the value is shared by every Ocr object and by Java code that
				// reads it.
				const string __id = "USE_GPU.Z";
				
				try {
					var __rm = _members.StaticFields.GetBooleanValue (__id);
					return __rm;
				} finally {
				}
			}
			set {
				const string __id = "USE_GPU.Z";
				
				try {
					_members.StaticFields.SetValue (__id, value);
				} finally {
				}
			}
		}

		[global::Android.Runtime.Register ("digitBoxes")]
		public global::System.Collections.IList? DigitBoxes {
			get {
				const string __id = "digitBoxes.Ljava/util/List;";
				
				try {
					// Each read fetches the field's current Java list and wraps it, so the
					// returned IList works on that Java list rather than on a managed copy.
					var __rm = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Android.Runtime.JavaList.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			set {
				const string __id = "digitBoxes.Ljava/util/List;";
				
				// Turns the managed list into a temporary local reference; the field keeps its own
				// reference, so the local one is deleted in finally even if SetValue throws.
				IntPtr native_value = global::Android.Runtime.JavaList.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		[global::Android.Runtime.Register ("expiry")]
		public global::Com.Galritor.Cardscan.Base.Expiry? Expiry {
			get {
				const string __id = "expiry.Lcom/galritor/cardscan/base/Expiry;";
				
				try {
					// The wrapper takes over the returned local reference; a null field yields
					// null.
					var __rm = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Java.Lang.Object.GetObject<global::Com.Galritor.Cardscan.Base.Expiry> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			set {
				const string __id = "expiry.Lcom/galritor/cardscan/base/Expiry;";
				
				// A null value gives a zero handle, which clears the Java field; the temporary
				// local reference is deleted afterwards.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		[global::Android.Runtime.Register ("expiryBox")]
		public global::Com.Galritor.Cardscan.Base.DetectedBox? ExpiryBox {
			get {
				const string __id = "expiryBox.Lcom/galritor/cardscan/base/DetectedBox;";
				
				try {
					var __rm = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Java.Lang.Object.GetObject<global::Com.Galritor.Cardscan.Base.DetectedBox> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			set {
				const string __id = "expiryBox.Lcom/galritor/cardscan/base/DetectedBox;";
				
				// Same temporary-reference pattern as the Expiry setter, for the DetectedBox
				// field.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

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

		protected Ocr (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='Ocr']/constructor[@name='Ocr' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe Ocr () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer already exists, so no second Java object is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Passing the runtime type lets a subclass be created through its own Java class;
				// SetHandle takes over the local reference between the two creation steps.
				var o = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		static Delegate? cb_predict_Landroid_graphics_Bitmap_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetPredict_Landroid_graphics_Bitmap_Landroid_content_Context_Handler ()
		{
			if (cb_predict_Landroid_graphics_Bitmap_Landroid_content_Context_ == null)
				cb_predict_Landroid_graphics_Bitmap_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Predict_Landroid_graphics_Bitmap_Landroid_content_Context_);
			return cb_predict_Landroid_graphics_Bitmap_Landroid_content_Context_;
		}

		/// <summary>
		/// Java passes the receiver, bitmap and context as borrowed references; the managed
		/// override's result is handed back as a new Java string made by NewString.
		/// </summary>
		static IntPtr n_Predict_Landroid_graphics_Bitmap_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_image, IntPtr native_context)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.Ocr> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var image = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_image, JniHandleOwnership.DoNotTransfer);
			var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Predict (image, context));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='Ocr']/method[@name='predict' and count(parameter)=2 and parameter[1][@type='android.graphics.Bitmap'] and parameter[2][@type='android.content.Context']]"
		[Register ("predict", "(Landroid/graphics/Bitmap;Landroid/content/Context;)Ljava/lang/String;", "GetPredict_Landroid_graphics_Bitmap_Landroid_content_Context_Handler")]
		public virtual unsafe string? Predict (global::Android.Graphics.Bitmap? image, global::Android.Content.Context? context)
		{
			try {
				// Two slots in Java signature order, the bitmap and then the context, each zero
				// when the argument is null.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
				__args [0] = new global::Java.Interop.JniArgumentValue ((image == null) ? IntPtr.Zero : ((global::Java.Lang.Object) image).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("predict.(Landroid/graphics/Bitmap;Landroid/content/Context;)Ljava/lang/String;", this, __args);
				// GetString copies the Java string into a .NET string and frees the local
				// reference through TransferLocalRef; a null Java result yields null.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both wrappers stay reachable until predict returns, so neither handle can be
				// finalized during the call.
				GC.KeepAlive (image);
				GC.KeepAlive (context);
			}
		}

	}
}
