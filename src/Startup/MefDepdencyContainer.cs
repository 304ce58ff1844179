/*
 * Builds a single process-wide MEF container on first access to Container, from each assembly in
 * the current working directory whose file name matches database.tools.dev.*.dll; those parts
 * supply the services the window resolves.
 */
using System.ComponentModel.Composition.Hosting;

namespace database.tools.dev.Startup
{
    public static class MefDepdencyContainer
    {
        public static CompositionContainer Container
        {
            get;
        }

        static MefDepdencyContainer()
        {
            Container = RegisterContainer();
        }

        static CompositionContainer RegisterContainer()
        {
            var catalog = new DirectoryCatalog(".", "database.tools.dev.*.dll");
            var compositionContainer = new CompositionContainer(catalog);
            compositionContainer.Compose(new CompositionBatch());
            return compositionContainer;
        }
    }
}
