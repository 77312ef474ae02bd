// Stands in for the Invoker classes of Xamarin.Android bindings: a binding interface over a Java object of the stand-ins, each member calling the Java method its [Register] names.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	public class JavaInvoker : DispatchProxy
	{
		object target;

		internal static object Wrap(Type binding, object target)
		{
			object proxy = Create(binding, typeof(JavaInvoker));
			((JavaInvoker)proxy).target = target;
			return proxy;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			RegisterAttribute r = method.GetCustomAttribute<RegisterAttribute>();
			if (r == null)
			{
				// IJavaObject's own members: Handle, Dispose
				return method.Name == "get_Handle" ? ((IJavaObject)target).Handle : null;
			}
			// Java objects go over as themselves; an array of them is filled by the Java side
			object[] java = args.Select(a => a is IJavaObject[] arr ? new object[arr.Length] : a is JavaInvoker j ? j.target : a).ToArray();
			object result = target.GetType().GetMethod(r.Name).Invoke(target, java);
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is IJavaObject[] arr)
				{
					for (int k = 0; k < arr.Length; k++)
					{
						arr.SetValue(Peer(arr.GetType().GetElementType(), ((object[])java[i])[k]), k);
					}
				}
			}
			return Peer(method.ReturnType, result);
		}

		// A Java value as the type the binding declares.
		static object Peer(Type type, object value)
		{
			return value == null || type.IsInstanceOfType(value) ? value : type.IsInterface ? Wrap(type, value) : Convert.ChangeType(value, type);
		}
	}
}
