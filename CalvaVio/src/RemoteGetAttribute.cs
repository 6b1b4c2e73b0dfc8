/*
 * Attributes that carry a URL for remote reads. The four concrete kinds add nothing beyond their
 * type, so code reading them tells them apart only by which class was applied.
 */
using System;

namespace CalvaVio
{
    /// <summary>
    /// Abstract, so it is applied only through one of the subclasses below.
    /// </summary>
    public abstract class RemoteGetAttribute: Attribute
    {
        public readonly string Url;

        protected RemoteGetAttribute(string url)
        {
            Url = url;
        }
    }

    public class SingletonRemoteGetAttribute: RemoteGetAttribute
    {
        public SingletonRemoteGetAttribute(string url) : base(url)
        {
			
        }
    }

    public class IdentityRemoteGetAttribute : RemoteGetAttribute
    {
        public IdentityRemoteGetAttribute(string url) : base(url)
        {

        }
    }

    public class StubListRemoteGetAttribute : RemoteGetAttribute
    {
		public StubListRemoteGetAttribute(string url) : base(url)
        {

        }
    }

    public class IdentityListRemoteGetAttribute: RemoteGetAttribute
    {
        public IdentityListRemoteGetAttribute(string url) : base(url)
		{

		}
    }
}
