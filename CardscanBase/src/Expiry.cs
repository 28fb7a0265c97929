/*
 * Managed peer for a Java class that holds a card's expiry as three public Java fields: month,
 * year and the text form. No value is cached on the managed side. Each property get or set goes
 * straight to the Java field through _members, so a change made on the Java side shows at the next
 * read. The no-argument constructor creates the Java object itself. The protected constructor only
 * wraps an object that already exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Galritor.Cardscan.Base {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='Expiry']"
	[global::Android.Runtime.Register ("com/galritor/cardscan/base/Expiry", DoNotGenerateAcw=true)]
	public class Expiry : global::Java.Lang.Object {

		/// <summary>
		/// Shared per-type table used for the field IDs, the class handle and the constructor
		/// lookup.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galritor/cardscan/base/Expiry", typeof (Expiry));

		[global::Android.Runtime.Register ("month")]
		public int Month {
			get {
				// Field key is the name plus its JNI type descriptor; "I" is a Java int.
				const string __id = "month.I";
				
				try {
					var __rm = _members.InstanceFields.GetInt32Value (__id, this);
					return __rm;
				} finally {
				}
			}
			set {
				const string __id = "month.I";
				
				try {
					_members.InstanceFields.SetValue (__id, this, value);
				} finally {
				}
			}
		}

		[global::Android.Runtime.Register ("string")]
		public string? String {
			get {
				const string __id = "string.Ljava/lang/String;";
				
				try {
					var __rm = _members.InstanceFields.GetObjectValue (__id, this);
					// TransferLocalRef lets GetString free the local reference once it has copied
					// the string into .NET, so repeated reads do not pile up local references.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			set {
				const string __id = "string.Ljava/lang/String;";
				
				// A new Java string is created from the value as a local reference and then stored
				// in the field.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					// The field keeps its own reference to the string, so the local one is deleted
					// in every case; without this, each assignment would leave a local reference
					// behind.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		[global::Android.Runtime.Register ("year")]
		public int Year {
			get {
				const string __id = "year.I";
				
				try {
					var __rm = _members.InstanceFields.GetInt32Value (__id, this);
					return __rm;
				} finally {
				}
			}
			set {
				const string __id = "year.I";
				
				try {
					_members.InstanceFields.SetValue (__id, this, value);
				} finally {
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

		/// <summary>
		/// Wraps an existing Java reference for the runtime; transfer decides whether this wrapper
		/// owns it.
		/// </summary>
		protected Expiry (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galritor.cardscan.base']/class[@name='Expiry']/constructor[@name='Expiry' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe Expiry () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call passes IntPtr.Zero, so a handle here means one was already set and no
			// second Java object may be made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// The constructor is looked up for the runtime type, so a managed subclass gets a
				// matching Java peer; SetHandle takes over the local reference, and
				// FinishCreateInstance then runs the Java constructor.
				var o = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

	}
}
