// Stands in for Android's LayoutInflater: builds view trees from the app's Resources/layout/<name>.xml, named by the app's Resource.Layout constants.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		internal LayoutInflater(Context context)
		{
			this.context = context;
		}

		public Context Context => context;

		/// <summary>
		/// Makes a new inflater on each call, unlike Android, which returns the context's layout
		/// inflater service.
		/// </summary>
		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		// As on Android: with attachToRoot the tree goes into root and root is returned, else the tree's top view.
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			XElement top = Load(resource);
			if (top.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
				{
					throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				}
				Children(top, root);
				return root;
			}
			View v = Create(top);
			if (root != null && attachToRoot)
			{
				root.AddView(v);
				return root;
			}
			// A root passed with attachToRoot false is ignored here, unlike Android, which still
			// gives the top view layout parameters made by that root.
			return v;
		}

		static XElement Load(int resource)
		{
			ResourceMap map = AndroidHost.Current.Resources;
			string name = map.LayoutName(resource);
			if (name == null)
			{
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
			}
			string file = map.LayoutFile(name);
			if (file == null)
			{
				throw new Android.Content.Res.Resources.NotFoundException("layout/" + name + ".xml");
			}
			return XDocument.Load(file).Root;
		}

		void Children(XElement parent, ViewGroup into)
		{
			foreach (XElement e in parent.Elements())
			{
				string n = e.Name.LocalName;
				if (n == "requestFocus")
				{
					into.RequestFocus();
				}
				else if (n == "include")
				{
					string layout = (string)e.Attribute("layout");
					int id = AndroidHost.Current.Resources.LayoutValue(layout.Substring(layout.IndexOf('/') + 1));
					// Attributes on the include tag, such as an id or visibility, are not applied
					// here, unlike Android, which lets them override the included root's.
					Inflate(id, into, true);
				}
				else
				{
					into.AddView(Create(e));
				}
			}
		}

		View Create(XElement e)
		{
			XmlAttributes attrs = new XmlAttributes(e);
			Type t = ViewType(e);
			View v;
			// Android requires this (Context, AttributeSet) constructor and fails without it.
			ConstructorInfo ci = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (ci != null)
			{
				v = (View)ci.Invoke(new object[] { context, attrs });
			}
			else
			{
				// (Context), or an app view's one-parameter constructor that takes its Activity.
				ci = Array.Find(t.GetConstructors(), c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(context));
				v = (View)(ci ?? throw new MissingMethodException(t.FullName + " has no constructor taking " + context.GetType().FullName)).Invoke(new object[] { context });
			}
			Apply(v, attrs);
			if (v is ViewGroup g)
			{
				Children(e, g);
			}
			return v;
		}

		static Type ViewType(XElement e)
		{
			string n = e.Name.LocalName;
			if (n == "view")
			{
				n = (string)e.Attribute("class");
			}
			Type t = null;
			if (n.Contains("."))
			{
				t = AndroidHost.Current.AppAssembly.GetType(n) ?? typeof(View).Assembly.GetType(n);
			}
			else
			{
				foreach (string ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
				{
					t = t ?? typeof(View).Assembly.GetType(ns + n);
				}
			}
			if (t == null || !typeof(View).IsAssignableFrom(t))
			{
				// A widget this host does not have: a plain container, or a text view for a leaf with text.
				t = e.HasElements ? typeof(FrameLayout) : e.Attribute(XName.Get("text", AndroidNs)) != null ? typeof(TextView) : typeof(View);
			}
			return t;
		}

		/// <summary>
		/// Only the attributes below take effect; sizes, margins, colours and the like are not
		/// applied, unlike Android.
		/// </summary>
		static void Apply(View v, XmlAttributes a)
		{
			string s = a.GetAttributeValue(AndroidNs, "id");
			if (s != null)
			{
				v.Id = AndroidHost.Current.Resources.IdValue(s);
			}
			s = a.GetAttributeValue(AndroidNs, "visibility");
			if (s != null)
			{
				v.Visibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			}
			s = a.GetAttributeValue(AndroidNs, "enabled");
			if (s != null)
			{
				v.Enabled = s != "false";
			}
			s = a.GetAttributeValue(AndroidNs, "focusable");
			if (s != null)
			{
				v.Focusable = s != "false";
			}
			if (v is TextView tv)
			{
				s = a.GetAttributeValue(AndroidNs, "text");
				// A resource reference is left unset here, unlike Android, which resolves it.
				if (s != null && !s.StartsWith("@"))
				{
					tv.Text = s;
				}
				s = a.GetAttributeValue(AndroidNs, "hint");
				if (s != null && !s.StartsWith("@"))
				{
					tv.Hint = s;
				}
				s = a.GetAttributeValue(AndroidNs, "inputType");
				if (s != null && s.Contains("assword"))
				{
					tv.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
				}
			}
			if (v is CompoundButton cb && a.GetAttributeValue(AndroidNs, "checked") == "true")
			{
				cb.Checked = true;
			}
			if (v is LinearLayout ll && a.GetAttributeValue(AndroidNs, "orientation") == "vertical")
			{
				ll.Orientation = Orientation.Vertical;
			}
		}

		sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
		{
			readonly List<XAttribute> list = new List<XAttribute>();

			internal XmlAttributes(XElement e)
			{
				foreach (XAttribute a in e.Attributes())
				{
					if (!a.IsNamespaceDeclaration)
					{
						list.Add(a);
					}
				}
			}

			public int AttributeCount => list.Count;

			public string GetAttributeName(int index) => list[index].Name.LocalName;

			public string GetAttributeValue(int index) => list[index].Value;

			public string GetAttributeValue(string namespaceUri, string name)
			{
				foreach (XAttribute a in list)
				{
					if (a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))
					{
						return a.Value;
					}
				}
				return null;
			}
		}
	}

	// The app's resource ids, read by reflection from its Resource classes (nested Layout and Id with const ints), and where its layout files lie.
	public sealed class ResourceMap
	{
		readonly Dictionary<int, string> layoutNames = new Dictionary<int, string>();
		readonly Dictionary<string, int> layoutValues = new Dictionary<string, int>();
		readonly Dictionary<string, int> idValues = new Dictionary<string, int>();
		readonly Dictionary<int, string> idNames = new Dictionary<int, string>();
		readonly string layoutDir;
		int nextId = 0x7f0f0000;

		internal ResourceMap(Assembly app, string layoutDir)
		{
			this.layoutDir = layoutDir;
			List<Type> resources = new List<Type>();
			Type main = app.GetType("GlinkA.Resource");
			if (main != null)
			{
				resources.Add(main);
			}
			foreach (Type t in SafeTypes(app))
			{
				if (t.Name == "Resource" && t != main && !t.IsNested)
				{
					resources.Add(t);
				}
			}
			foreach (Type r in resources)
			{
				Read(r.GetNestedType("Layout"), layoutValues, layoutNames);
				Read(r.GetNestedType("Id"), idValues, idNames);
			}
			idNames[Android.Resource.Id.Home] = "home";
			idValues["android:home"] = Android.Resource.Id.Home;
		}

		static Type[] SafeTypes(Assembly a)
		{
			try
			{
				return a.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return Array.FindAll(e.Types, t => t != null);
			}
		}

		static void Read(Type nested, Dictionary<string, int> values, Dictionary<int, string> names)
		{
			if (nested == null)
			{
				return;
			}
			foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (f.FieldType == typeof(int) && !values.ContainsKey(f.Name))
				{
					int v = (int)f.GetValue(null);
					values[f.Name] = v;
					if (!names.ContainsKey(v))
					{
						names[v] = f.Name;
					}
				}
			}
		}

		public string LayoutName(int value)
		{
			string n;
			return layoutNames.TryGetValue(value, out n) ? n : null;
		}

		public int LayoutValue(string name)
		{
			int v;
			if (!layoutValues.TryGetValue(name, out v))
			{
				throw new Android.Content.Res.Resources.NotFoundException("layout/" + name);
			}
			return v;
		}

		public string LayoutFile(string name)
		{
			if (layoutDir == null)
			{
				return null;
			}
			string f = Path.Combine(layoutDir, name + ".xml");
			if (File.Exists(f))
			{
				return f;
			}
			foreach (string g in Directory.GetFiles(layoutDir, "*.xml"))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(g), name, StringComparison.OrdinalIgnoreCase))
				{
					return g;
				}
			}
			return null;
		}

		// "@+id/x", "@id/x" or "x" -> Resource.Id.x; "@android:id/x" -> Android's; an id the app lacks gets a new number.
		public int IdValue(string reference)
		{
			string name = reference.Substring(reference.IndexOf('/') + 1);
			if (reference.StartsWith("@android:"))
			{
				name = "android:" + name;
			}
			int v;
			lock (idValues)
			{
				if (!idValues.TryGetValue(name, out v))
				{
					v = ++nextId;
					idValues[name] = v;
					idNames[v] = name;
				}
			}
			return v;
		}

		public bool TryIdValue(string name, out int value)
		{
			lock (idValues)
			{
				return idValues.TryGetValue(name, out value);
			}
		}

		public string IdName(int value)
		{
			string n;
			lock (idValues)
			{
				return idNames.TryGetValue(value, out n) ? n : null;
			}
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		/// <summary>
		/// A new Configuration from its parameterless constructor on each read, unlike Android,
		/// which gives the resources' current configuration.
		/// </summary>
		public Configuration Configuration => new Configuration();

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}
