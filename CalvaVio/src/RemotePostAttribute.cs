/*
 * Attribute holding a URL and a result type, both set at construction and exposed as read-only
 * fields.
 */
using System;

namespace CalvaVio{
    public class RemotePostAttribute: Attribute
    {
        public readonly string Url;
        public readonly Type ResultType;

        public RemotePostAttribute(string url, Type resultType)
        {
            Url = url;
            ResultType = resultType;
        }
    }
}
