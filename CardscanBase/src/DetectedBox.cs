/*
 * Managed peer for a Java class whose instances can be ordered against one another. Calls from
 * .NET go to the Java compareTo through the shared _members table. Calls from Java reach a managed
 * override through a native callback, which is found by the handler name in the Register
 * attribute. Each member here resolves the Java class and methods through _members, so they all
 * share one class handle and one method cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='DetectedBox']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/DetectedBox", DoNotGenerateAcw=true)]
	public class DetectedBox : global::Java.Lang.Object, global::Java.Lang.IComparable {

		/// <summary>
		/// One member table per type, keyed by the JNI class name; every property and call below
		/// looks up methods and the class handle through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/DetectedBox", typeof (DetectedBox));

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
		/// Used by the runtime when it wraps a Java reference it already has; transfer tells
		/// whether this wrapper takes over the reference or leaves it with the caller.
		/// </summary>
		protected DetectedBox (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static Delegate? cb_compareTo_Ljava_lang_Object_;
#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI-callable delegate on first use and keeps it in the static field, so every
		/// later registration reuses the same delegate.
		/// </summary>
		static Delegate GetCompareTo_Ljava_lang_Object_Handler ()
		{
			if (cb_compareTo_Ljava_lang_Object_ == null)
				cb_compareTo_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int>) n_CompareTo_Ljava_lang_Object_);
			return cb_compareTo_Ljava_lang_Object_;
		}

		/// <summary>
		/// Entry point Java calls when compareTo is dispatched on a managed peer. Both handles are
		/// wrapped without taking ownership, because Java still owns them, and the virtual
		/// CompareTo then runs, so a subclass override answers.
		/// </summary>
		static int n_CompareTo_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_o)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Galritor.Cardscan.Base.DetectedBox> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var o = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_o, JniHandleOwnership.DoNotTransfer);
			return __this.CompareTo (o);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='DetectedBox']/method[@name='compareTo' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
		[Register ("compareTo", "(Ljava/lang/Object;)I", "GetCompareTo_Ljava_lang_Object_Handler")]
		public virtual unsafe int CompareTo (global::Java.Lang.Object? o)
		{
			try {
				// One argument slot on the stack, with no heap allocation; a null argument is
				// passed as IntPtr.Zero, which Java receives as null.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((o == null) ? IntPtr.Zero : ((global::Java.Lang.Object) o).Handle);
				// The method is found by name and JNI signature, and returns an int; Java's
				// virtual dispatch picks the implementation.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("compareTo.(Ljava/lang/Object;)I", this, __args);
				return __rm;
			} finally {
				// Keeps the argument's managed peer reachable until the Java call has returned, so
				// its handle is not released while Java is still using it.
				GC.KeepAlive (o);
			}
		}

	}
}
