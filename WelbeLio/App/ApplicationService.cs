using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace WelbeLio.App
{
    /// <summary>
    /// Resolves exports by contract type from the host's MEF container.
    /// </summary>
    public class ApplicationService
    {
        private readonly CompositionContainer container;

        public ApplicationService()
            : this(new CompositionContainer())
        {
        }

        public ApplicationService(CompositionContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// The export of T, the first one where several are exported, or the default of T when
        /// none is: callers test the result for null.
        /// </summary>
        public T GetInstanceOf<T>()
        {
            try
            {
                return this.container.GetExportedValues<T>().FirstOrDefault();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
