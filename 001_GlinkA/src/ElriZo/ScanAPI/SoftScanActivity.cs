/*
 * Lets managed code use a Java activity class through JNI. Each static string property mirrors one
 * static java.lang.String field on the Java class, and it finds that field through a field ID that
 * is looked up on first use and then cached. Every lookup goes through class_ref, which resolves
 * the Java class once and keeps the handle in java_class_handle. The public constructor either
 * creates a Java object of the derived type or runs the Java no-argument constructor. The onCreate
 * connector turns a Java onCreate call into a call to the managed OnCreate on the matching managed
 * object.
 */
using System;
using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']"
	[global::Android.Runtime.Register ("com/elrizo/scanapi/SoftScanActivity", DoNotGenerateAcw=true)]
	public class SoftScanActivity : global::Android.App.Activity {
		/// <summary>
		/// Cached JNI field ID for DO_BEEP. Zero means it has not been looked up yet; the first get
		/// or set fills it and later calls reuse it. If two threads race here, both look up and
		/// store the same ID value.
		/// </summary>
		static IntPtr DO_BEEP_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_BEEP']"
		[Register ("DO_BEEP")]
		public static string DoBeep {
			get {
				// The signature "Ljava/lang/String;" must match the Java field's declared type and
				// the name must match exactly. A mismatch makes the lookup fail and no value is
				// read.
				if (DO_BEEP_jfieldId == IntPtr.Zero)
					DO_BEEP_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_BEEP", "Ljava/lang/String;");
				// Returns a JNI local reference to the field's current string, or a null reference
				// when the Java field holds null.
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_BEEP_jfieldId);
				// TransferLocalRef hands the local reference to GetString, which copies the
				// characters into a managed string and releases the reference. Without that, each
				// read would leave one local reference behind. A null Java value comes back as
				// null.
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			// Writing replaces the Java class's static field, so every Java instance and any Java
			// code reading DO_BEEP sees the new value.
			set {
				if (DO_BEEP_jfieldId == IntPtr.Zero)
					DO_BEEP_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_BEEP", "Ljava/lang/String;");
				// Builds a new Java string from the managed value. This local reference belongs to
				// this setter until it is deleted.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					// After this call, the static field holds its own reference to the Java
					// string, so deleting the local reference below does not clear the field.
					JNIEnv.SetStaticField (class_ref, DO_BEEP_jfieldId, native_value);
				} finally {
					// Runs in finally so the local reference is freed even if SetStaticField
					// throws.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_CODABAR. It uses the same lazy lookup, copy-on-read and
		/// release-after-write steps as DoBeep.
		/// </summary>
		static IntPtr DO_CODABAR_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_CODABAR']"
		[Register ("DO_CODABAR")]
		public static string DoCodabar {
			get {
				if (DO_CODABAR_jfieldId == IntPtr.Zero)
					DO_CODABAR_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODABAR", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_CODABAR_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_CODABAR_jfieldId == IntPtr.Zero)
					DO_CODABAR_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODABAR", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_CODABAR_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_CODE128. Each read makes a fresh managed string, so two reads are
		/// equal by value but are not the same object.
		/// </summary>
		static IntPtr DO_CODE128_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_CODE128']"
		[Register ("DO_CODE128")]
		public static string DoCode128 {
			get {
				if (DO_CODE128_jfieldId == IntPtr.Zero)
					DO_CODE128_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE128", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_CODE128_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_CODE128_jfieldId == IntPtr.Zero)
					DO_CODE128_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE128", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_CODE128_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_CODE39. The setter changes a class-wide Java static, not
		/// per-instance state, so it has an effect even when no activity object exists yet.
		/// </summary>
		static IntPtr DO_CODE39_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_CODE39']"
		[Register ("DO_CODE39")]
		public static string DoCode39 {
			get {
				if (DO_CODE39_jfieldId == IntPtr.Zero)
					DO_CODE39_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE39", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_CODE39_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_CODE39_jfieldId == IntPtr.Zero)
					DO_CODE39_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE39", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_CODE39_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_CODE93. The getter and setter share this one cache, so whichever
		/// runs first does the lookup.
		/// </summary>
		static IntPtr DO_CODE93_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_CODE93']"
		[Register ("DO_CODE93")]
		public static string DoCode93 {
			get {
				if (DO_CODE93_jfieldId == IntPtr.Zero)
					DO_CODE93_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE93", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_CODE93_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_CODE93_jfieldId == IntPtr.Zero)
					DO_CODE93_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_CODE93", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_CODE93_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_DATAMATRIX. The C# property name can change freely, but the
		/// "DO_DATAMATRIX" text here and in the lookup must stay identical to the Java field name.
		/// </summary>
		static IntPtr DO_DATAMATRIX_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_DATAMATRIX']"
		[Register ("DO_DATAMATRIX")]
		public static string DoDatamatrix {
			get {
				if (DO_DATAMATRIX_jfieldId == IntPtr.Zero)
					DO_DATAMATRIX_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_DATAMATRIX", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_DATAMATRIX_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_DATAMATRIX_jfieldId == IntPtr.Zero)
					DO_DATAMATRIX_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_DATAMATRIX", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_DATAMATRIX_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_EAN13. It follows the same pattern: look up once, read with
		/// TransferLocalRef, write with a local string that is always deleted.
		/// </summary>
		static IntPtr DO_EAN13_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_EAN13']"
		[Register ("DO_EAN13")]
		public static string DoEan13 {
			get {
				if (DO_EAN13_jfieldId == IntPtr.Zero)
					DO_EAN13_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_EAN13", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_EAN13_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_EAN13_jfieldId == IntPtr.Zero)
					DO_EAN13_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_EAN13", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_EAN13_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_EAN8. Both accessors check for IntPtr.Zero before use, because an
		/// unresolved ID cannot be passed to the JNI field calls.
		/// </summary>
		static IntPtr DO_EAN8_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_EAN8']"
		[Register ("DO_EAN8")]
		public static string DoEan8 {
			get {
				if (DO_EAN8_jfieldId == IntPtr.Zero)
					DO_EAN8_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_EAN8", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_EAN8_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_EAN8_jfieldId == IntPtr.Zero)
					DO_EAN8_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_EAN8", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_EAN8_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_FLASHBUTTONID. The field is a string in Java, so the property
		/// exposes it as a string with no conversion.
		/// </summary>
		static IntPtr DO_FLASHBUTTONID_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_FLASHBUTTONID']"
		[Register ("DO_FLASHBUTTONID")]
		public static string DoFlashbuttonid {
			get {
				if (DO_FLASHBUTTONID_jfieldId == IntPtr.Zero)
					DO_FLASHBUTTONID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_FLASHBUTTONID", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_FLASHBUTTONID_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_FLASHBUTTONID_jfieldId == IntPtr.Zero)
					DO_FLASHBUTTONID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_FLASHBUTTONID", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_FLASHBUTTONID_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_ITF. The lookup goes through class_ref, so the first access here
		/// may also resolve and cache the Java class itself.
		/// </summary>
		static IntPtr DO_ITF_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_ITF']"
		[Register ("DO_ITF")]
		public static string DoItf {
			get {
				if (DO_ITF_jfieldId == IntPtr.Zero)
					DO_ITF_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_ITF", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_ITF_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_ITF_jfieldId == IntPtr.Zero)
					DO_ITF_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_ITF", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_ITF_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_LAYOUTID. Like the other fields, it is read and written as a
		/// java.lang.String through the "Ljava/lang/String;" signature.
		/// </summary>
		static IntPtr DO_LAYOUTID_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_LAYOUTID']"
		[Register ("DO_LAYOUTID")]
		public static string DoLayoutid {
			get {
				if (DO_LAYOUTID_jfieldId == IntPtr.Zero)
					DO_LAYOUTID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_LAYOUTID", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_LAYOUTID_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_LAYOUTID_jfieldId == IntPtr.Zero)
					DO_LAYOUTID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_LAYOUTID", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_LAYOUTID_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_QRCODE. A value set from C# is returned unchanged by a later get,
		/// unless Java code changes the static field in between.
		/// </summary>
		static IntPtr DO_QRCODE_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_QRCODE']"
		[Register ("DO_QRCODE")]
		public static string DoQrcode {
			get {
				if (DO_QRCODE_jfieldId == IntPtr.Zero)
					DO_QRCODE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_QRCODE", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_QRCODE_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_QRCODE_jfieldId == IntPtr.Zero)
					DO_QRCODE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_QRCODE", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_QRCODE_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_RSS14. This is a separate cache from every other property's, so
		/// resolving one field never resolves another.
		/// </summary>
		static IntPtr DO_RSS14_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_RSS14']"
		[Register ("DO_RSS14")]
		public static string DoRss14 {
			get {
				if (DO_RSS14_jfieldId == IntPtr.Zero)
					DO_RSS14_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_RSS14", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_RSS14_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_RSS14_jfieldId == IntPtr.Zero)
					DO_RSS14_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_RSS14", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_RSS14_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_STICKY. Its accessors do not touch any instance, so they work
		/// before any SoftScanActivity has been constructed.
		/// </summary>
		static IntPtr DO_STICKY_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_STICKY']"
		[Register ("DO_STICKY")]
		public static string DoSticky {
			get {
				if (DO_STICKY_jfieldId == IntPtr.Zero)
					DO_STICKY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_STICKY", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_STICKY_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_STICKY_jfieldId == IntPtr.Zero)
					DO_STICKY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_STICKY", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_STICKY_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_UPCE. In the setter, deleting the local string happens after the
		/// store, which is the order the static field's own reference needs.
		/// </summary>
		static IntPtr DO_UPCE_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_UPCE']"
		[Register ("DO_UPCE")]
		public static string DoUpce {
			get {
				if (DO_UPCE_jfieldId == IntPtr.Zero)
					DO_UPCE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_UPCE", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_UPCE_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_UPCE_jfieldId == IntPtr.Zero)
					DO_UPCE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_UPCE", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_UPCE_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_VIBRATE. The getter returns null when the Java field is null, so
		/// callers should handle a null result.
		/// </summary>
		static IntPtr DO_VIBRATE_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_VIBRATE']"
		[Register ("DO_VIBRATE")]
		public static string DoVibrate {
			get {
				if (DO_VIBRATE_jfieldId == IntPtr.Zero)
					DO_VIBRATE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_VIBRATE", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_VIBRATE_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_VIBRATE_jfieldId == IntPtr.Zero)
					DO_VIBRATE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_VIBRATE", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_VIBRATE_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for DO_VIEWFINDERID. It uses the same one-time lookup, so the first
		/// access pays the lookup cost and later accesses do not.
		/// </summary>
		static IntPtr DO_VIEWFINDERID_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='DO_VIEWFINDERID']"
		[Register ("DO_VIEWFINDERID")]
		public static string DoViewfinderid {
			get {
				if (DO_VIEWFINDERID_jfieldId == IntPtr.Zero)
					DO_VIEWFINDERID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_VIEWFINDERID", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DO_VIEWFINDERID_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (DO_VIEWFINDERID_jfieldId == IntPtr.Zero)
					DO_VIEWFINDERID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DO_VIEWFINDERID", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, DO_VIEWFINDERID_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Field ID cache for INTENT_ZXING. This is the last of the mirrored static string fields
		/// and follows the same read and write steps.
		/// </summary>
		static IntPtr INTENT_ZXING_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/field[@name='INTENT_ZXING']"
		[Register ("INTENT_ZXING")]
		public static string IntentZxing {
			get {
				if (INTENT_ZXING_jfieldId == IntPtr.Zero)
					INTENT_ZXING_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "INTENT_ZXING", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, INTENT_ZXING_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (INTENT_ZXING_jfieldId == IntPtr.Zero)
					INTENT_ZXING_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "INTENT_ZXING", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, INTENT_ZXING_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// FindClass fills java_class_handle on its first call and returns the stored handle on
		/// later calls. Every field, constructor and method lookup in the class depends on this.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/elrizo/scanapi/SoftScanActivity", ref java_class_handle);
			}
		}

		/// <summary>
		/// Together with ThresholdType, this tells the base object which Java class and managed
		/// type this binding stops at. The base uses that when deciding how to dispatch calls made
		/// for derived types.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SoftScanActivity); }
		}

		/// <summary>
		/// Backing store for class_ref. It stays zero until the first class lookup and then keeps
		/// the resolved class handle.
		/// </summary>
		internal static IntPtr java_class_handle;

		/// <summary>
		/// Wraps an existing Java object instead of creating one. The transfer value says whether
		/// the new wrapper takes over the given reference.
		/// </summary>
		protected SoftScanActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.elrizo.scanapi']/class[@name='SoftScanActivity']/constructor[@name='SoftScanActivity' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public SoftScanActivity () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// When a Java object is already attached, creating another would give this wrapper two
			// Java objects, so the constructor returns early.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// For a derived managed type, the Java object must be of that type's own Java
				// class. Creating it from GetType() with "()V" does that, and it is why this
				// branch returns before the base constructor ID is used.
				if (GetType () != typeof (SoftScanActivity)) {
					// Start allocates the Java object and binds it to this wrapper first. Finish
					// then runs the Java constructor, so callbacks made during construction can
					// already find the managed object.
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// Caches the ID of the Java no-argument constructor. Only construction of the
				// exact SoftScanActivity type reaches this point.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// Same two-step creation as above, but it targets the base Java class and the
				// cached constructor ID instead of the derived type.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Holds the delegate given to Java for onCreate callbacks. It is built once and reused, so
		/// the same delegate object stays referenced.
		/// </summary>
		static Delegate cb_onCreate_Landroid_os_Bundle_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate on first request by wrapping n_OnCreate_Landroid_os_Bundle_ with
		/// JNINativeWrapper.CreateDelegate so it can be called from native code. Later requests
		/// return the cached one.
		/// </summary>
		static Delegate GetOnCreate_Landroid_os_Bundle_Handler ()
		{
			if (cb_onCreate_Landroid_os_Bundle_ == null)
				cb_onCreate_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnCreate_Landroid_os_Bundle_);
			return cb_onCreate_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Runs when Java calls onCreate. It maps the raw handles for the activity and the Bundle
		/// to managed objects, then forwards the call.
		/// </summary>
		static void n_OnCreate_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// DoNotTransfer leaves the caller's references untouched, because the handles are only
			// borrowed for this call.
			SoftScanActivity __this = global::Java.Lang.Object.GetObject<SoftScanActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// When Java passes a null Bundle, the handle is zero and p0 is null. OnCreate then
			// receives null, for example on a first launch with no saved state.
			global::Android.OS.Bundle p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_p0, JniHandleOwnership.DoNotTransfer);
			// OnCreate is virtual, so a managed subclass override receives the call rather than
			// only the base method.
			__this.OnCreate (p0);
		}
#pragma warning restore 0169

		static IntPtr id_onCreate_Landroid_os_Bundle_;
	}
}
