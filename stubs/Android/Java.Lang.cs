// Stands in for Xamarin.Android's Java binding base types (Java.Lang, Java.IO, Java.Util) and the Android.Runtime attributes.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public RegisterAttribute(string name, string signature, string connector)
		{
			Name = name;
			Signature = signature;
			Connector = connector;
		}

		public string Name { get; }
		public string Signature { get; set; }
		public string Connector { get; set; }
		public bool DoNotGenerateAcw { get; set; }
		public int ApiSince { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
		public bool Conditional { get; set; }
	}

	public static class ResourceIdManager
	{
		// The ids of the app's Resource class are its own constants here: nothing to update.
		public static void UpdateIdValues()
		{
		}
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// Returns the delegate itself, unlike Xamarin.Android, whose wrapper catches exceptions
		/// thrown by the managed callback.
		/// </summary>
		public static Delegate CreateDelegate(Delegate dlg)
		{
			return dlg;
		}
	}
}

namespace Java.Lang
{
	using Android.Runtime;

	public class Object : IJavaObject
	{
		static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
		static long nextHandle = 0x10000;

		// A new handle for a C# object standing for a Java one (JNIEnv and SetHandle share this table).
		internal static IntPtr AddHandle(object value)
		{
			lock (handles)
			{
				IntPtr h = new IntPtr(nextHandle += 8);
				handles[h] = value;
				return h;
			}
		}

		internal static object FromHandle(IntPtr handle)
		{
			lock (handles)
			{
				object o;
				return handles.TryGetValue(handle, out o) ? o : null;
			}
		}

		internal static void RemoveHandle(IntPtr handle)
		{
			lock (handles)
			{
				handles.Remove(handle);
			}
		}

		/// <summary>
		/// Handle stays IntPtr.Zero, unlike Xamarin.Android, where this constructor creates the
		/// Java peer.
		/// </summary>
		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle != IntPtr.Zero)
			{
				SetHandle(handle, transfer);
			}
		}

		public IntPtr Handle { get; private set; }

		protected virtual IntPtr ThresholdClass => IntPtr.Zero;

		protected virtual Type ThresholdType => GetType();

		/// <summary>
		/// transfer is ignored here; Xamarin.Android uses it to release or keep the reference
		/// passed in.
		/// </summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			Handle = value;
			if (value != IntPtr.Zero)
			{
				lock (handles)
				{
					handles[value] = this;
				}
			}
		}

		// A binding interface over a Java object of another type goes through an invoker (Invoker.cs).
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			object o = FromHandle(handle);
			return o as T ?? (o != null && typeof(T).IsInterface ? (T)JavaInvoker.Wrap(typeof(T), o) : null);
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return FromHandle(handle) as T;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Empty: the handle stays in the table and Handle keeps its value, unlike Xamarin.Android,
		/// which releases the Java reference.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public Class Class => new Class(GetType());

		// Java's boxing of plain values (View.Tag = 5; (int)view.Tag).
		public static implicit operator Object(int value) => new Boxed(value);
		public static implicit operator Object(long value) => new Boxed(value);
		public static implicit operator Object(bool value) => new Boxed(value);
		public static implicit operator Object(double value) => new Boxed(value);
		public static implicit operator Object(string value) => value == null ? null : new Boxed(value);
		public static explicit operator int(Object value) => Convert.ToInt32(((Boxed)value).Value);
		public static explicit operator long(Object value) => Convert.ToInt64(((Boxed)value).Value);
		public static explicit operator bool(Object value) => (bool)((Boxed)value).Value;
		public static explicit operator double(Object value) => Convert.ToDouble(((Boxed)value).Value);
		public static explicit operator string(Object value) => value?.ToString();
	}

	// A plain C# value held as a Java object.
	public sealed class Boxed : Object
	{
		public Boxed(object value)
		{
			Value = value;
		}

		public object Value { get; }

		public override string ToString() => Value?.ToString();

		public override bool Equals(object obj) => obj is Boxed b && Equals(Value, b.Value);

		public override int GetHashCode() => Value?.GetHashCode() ?? 0;
	}

	public sealed class Class : Object
	{
		readonly Type type;

		internal Class(Type type)
		{
			this.type = type;
		}

		public string Name => type.FullName;

		// Finds the C# method of that name (Java's camel case or .NET's Pascal case).
		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			// Parameter types are not compared, only their count, and non-public methods also
			// match, unlike Java, which needs a public method with exactly those types.
			foreach (System.Reflection.MethodInfo m in type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static))
			{
				if (string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == (parameterTypes?.Length ?? 0))
				{
					return new Reflect.Method(m);
				}
			}
			throw new NoSuchMethodException(name);
		}
	}

	public class NoSuchMethodException : System.Exception
	{
		public NoSuchMethodException(string name) : base(name)
		{
		}
	}
}

namespace Java.Lang.Reflect
{
	public class Method : Java.Lang.Object
	{
		readonly System.Reflection.MethodInfo method;

		internal Method(System.Reflection.MethodInfo method)
		{
			this.method = method;
		}

		public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
		{
			return method.Invoke(receiver, args) as Java.Lang.Object;
		}
	}
}

namespace Java.IO
{
	public class IOException : System.IO.IOException
	{
		public IOException()
		{
		}

		public IOException(string message) : base(message)
		{
		}
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public File(File dir, string name)
		{
			Path = System.IO.Path.Combine(dir.Path, name);
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public string Name => System.IO.Path.GetFileName(Path);

		public bool Exists()
		{
			return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		}

		public bool Mkdirs()
		{
			// True also when the directory was already there, unlike Java, which returns true only
			// if it created it.
			return System.IO.Directory.CreateDirectory(Path).Exists;
		}

		// Readable by everyone or only the owner: the host's files are the user's, so this succeeds when the file is there.
		public bool SetReadable(bool readable, bool ownerOnly)
		{
			return Exists();
		}

		public override string ToString() => Path;
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid value;

		UUID(Guid value)
		{
			this.value = value;
		}

		public static UUID FromString(string name)
		{
			return new UUID(Guid.Parse(name));
		}

		public static UUID RandomUUID()
		{
			return new UUID(Guid.NewGuid());
		}

		public override string ToString() => value.ToString();

		public override bool Equals(object obj) => obj is UUID u && u.value == value;

		public override int GetHashCode() => value.GetHashCode();
	}
}
