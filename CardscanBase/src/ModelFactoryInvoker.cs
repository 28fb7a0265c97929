/*
 * Concrete wrapper for Java ModelFactory objects that reach managed code, since the abstract
 * ModelFactory cannot be instantiated itself. Its two overrides forward LoadFindFourFile and
 * LoadRecognizeDigitsFile to the Java object, while LoadModelFromResource and SharedInstance are
 * inherited from ModelFactory.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/ModelFactory", DoNotGenerateAcw=true)]
	internal class ModelFactoryInvoker : ModelFactory {

		/// <summary>
		/// A separate table whose managed type is the invoker, so ThresholdType reports
		/// ModelFactoryInvoker while the Java class name stays the same.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/ModelFactory", typeof (ModelFactoryInvoker));


		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Only wraps an existing handle and never creates a Java object.
		/// </summary>
		public ModelFactoryInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='loadFindFourFile' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("loadFindFourFile", "(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", "GetLoadFindFourFile_Landroid_content_Context_Handler")]
		public override unsafe global::Java.Nio.MappedByteBuffer? LoadFindFourFile (global::Android.Content.Context? p0)
		{
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// InvokeAbstractObjectMethod dispatches on the Java object's own class, which must
				// supply the body because the method is abstract; the sole argument is the context
				// handle, or zero for null.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("loadFindFourFile.(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Nio.MappedByteBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps p0 reachable until the Java call has finished with its handle.
				GC.KeepAlive (p0);
			}
		}
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='ModelFactory']/method[@name='loadRecognizeDigitsFile' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("loadRecognizeDigitsFile", "(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", "GetLoadRecognizeDigitsFile_Landroid_content_Context_Handler")]
		public override unsafe global::Java.Nio.MappedByteBuffer? LoadRecognizeDigitsFile (global::Android.Content.Context? p0)
		{
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Same shape as LoadFindFourFile apart from the Java method name; the wrapper
				// takes ownership of the returned local reference.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("loadRecognizeDigitsFile.(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Nio.MappedByteBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (p0);
			}
		}

	}
}
