// Stand-in for the Java types that Xamarin.Android binds (Java.Lang, Java.IO, Java.Util): plain .NET
// classes with the members that the project calls.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject, IDisposable
	{
		/// <summary>
		/// Always zero in this stub, whereas a real bound Java object returns its JNI handle.
		/// </summary>
		public IntPtr Handle { get { return IntPtr.Zero; } }

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A thread whose Run is overridden; Start runs it on a new background thread.
	/// </summary>
	public class Thread : Object
	{
		public void Start()
		{
			new System.Threading.Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
		}

		public virtual void Run()
		{
		}
	}

	public class Boolean : Object
	{
		private readonly bool value;

		public Boolean(bool value)
		{
			this.value = value;
		}

		public bool BooleanValue()
		{
			return value;
		}
	}

	public class Float : Object
	{
		private readonly float value;

		public Float(float value)
		{
			this.value = value;
		}

		public float FloatValue()
		{
			return value;
		}
	}

	public class String : Object
	{
		private readonly string value;

		public String(string value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value;
		}
	}
}

namespace Java.IO
{
	public class IOException : Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public string AbsolutePath { get; }

		public File(string path)
		{
			// Path.GetFullPath also resolves ".." segments, which Java's getAbsolutePath leaves in
			// place.
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}
	}
}

namespace Java.Util
{
	public class UUID : Java.Lang.Object
	{
		private readonly Guid value;

		private UUID(Guid value)
		{
			this.value = value;
		}

		public static UUID RandomUUID()
		{
			return new UUID(Guid.NewGuid());
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}
}
