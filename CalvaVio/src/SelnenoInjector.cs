/*
 * Keeps one Ninject kernel in a static field. Init must run before GetService, which resolves a
 * type from that kernel, optionally by binding name. Calling Init again replaces the kernel.
 */
using Ninject;
using Ninject.Activation.Caching;
using Ninject.Modules;
using Ninject.Planning.Bindings;

namespace CalvaVio
{
    public static class SelnenoInjector
    {

        static IKernel kernel;
        public static void Init(params INinjectModule[] modules)
        {
            kernel = new StandardKernel(modules);
        }

        public static T GetService<T>()
        {
            return kernel.Get<T>();
        }

        public static T GetService<T>(string name)
        {
            return kernel.Get<T>(name);
        }
    }
}
