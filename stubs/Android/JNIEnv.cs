// Stands in for Android.Runtime.JNIEnv: a table of handles to C# objects; a Java class is the stub type registered under its JNI name (ScanAPI's Java side is in stubs/ScanAPI).
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	public static class JNIEnv
	{
		// The C# type standing for a Java class: a class [Register]ed under that name that is not itself a binding.
		static Type JavaClass(string jniName)
		{
			foreach (Type t in typeof(JNIEnv).Assembly.GetTypes())
			{
				RegisterAttribute r = t.GetCustomAttribute<RegisterAttribute>(false);
				if (t.IsClass && r != null && r.Name == jniName && !r.DoNotGenerateAcw)
				{
					return t;
				}
			}
			throw new TypeLoadException("java.lang.NoClassDefFoundError: " + jniName);
		}

		public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
		{
			if (cachedJniClassHandle == IntPtr.Zero)
			{
				cachedJniClassHandle = Java.Lang.Object.AddHandle(JavaClass(classname));
			}
			return cachedJniClassHandle;
		}

		static Type ClassOf(IntPtr jclass)
		{
			return (Type) Java.Lang.Object.FromHandle(jclass);
		}

		static FieldInfo FieldOf(IntPtr jfieldID)
		{
			return (FieldInfo) Java.Lang.Object.FromHandle(jfieldID);
		}

		public static IntPtr GetStaticFieldID(IntPtr jclass, string name, string sig)
		{
			FieldInfo f = ClassOf(jclass).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			if (f == null)
			{
				throw new MissingFieldException("java.lang.NoSuchFieldError: " + name + " " + sig);
			}
			return Java.Lang.Object.AddHandle(f);
		}

		public static IntPtr GetMethodID(IntPtr jclass, string name, string sig)
		{
			return Java.Lang.Object.AddHandle(ClassOf(jclass).FullName + "." + name + sig);
		}

		// A new local reference to the field's value (IntPtr.Zero for null).
		public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID)
		{
			return NewLocalRef(FieldOf(jfieldID).GetValue(null));
		}

		public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, IntPtr val)
		{
			FieldOf(jfieldID).SetValue(null, Java.Lang.Object.FromHandle(val));
		}

		static IntPtr NewLocalRef(object value)
		{
			return value == null ? IntPtr.Zero : Java.Lang.Object.AddHandle(value);
		}

		public static IntPtr NewString(string text)
		{
			return NewLocalRef(text);
		}

		public static string GetString(IntPtr value, JniHandleOwnership transfer)
		{
			string s = Java.Lang.Object.FromHandle(value) as string;
			if (transfer == JniHandleOwnership.TransferLocalRef)
			{
				DeleteLocalRef(value);
			}
			return s;
		}

		public static void DeleteLocalRef(IntPtr jobject)
		{
			if (jobject != IntPtr.Zero)
			{
				Java.Lang.Object.RemoveHandle(jobject);
			}
		}

		// A new Java instance: its handle; the C# peer takes it over through SetHandle.
		public static IntPtr StartCreateInstance(Type type, string jniCtorSignature)
		{
			return Java.Lang.Object.AddHandle(type);
		}

		public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId)
		{
			return Java.Lang.Object.AddHandle(ClassOf(jclass));
		}

		// The Java constructors of the stand-in classes have nothing to set up.
		public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature)
		{
		}

		public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId)
		{
		}
	}
}
