namespace Connecter.Composition
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Windows;
    using Connecter.Common;


    /// <summary>
    /// Provide MEF style composition for views/services/viewmodels types.
    /// </summary>
    public class CompositionCore
    {
        #region internal Properties
        /// <summary>
        /// Every lookup in this class goes through the container owned by the ViewModelRepository
        /// singleton's resolver.
        /// </summary>
        internal static CompositionContainer Container
        {
            get { return Connecter.Composition.ViewModelRepository.Instance.Resolver.Container; }
        }
        #endregion

        #region internal Methods

        internal static void Initialize()
        {
            ViewModelRepository.EnsureContainer();
        }

        internal static void Reset()
        {
            ViewModelRepository.Reset();
        }
        #endregion //internal Methods


        #region Public Methods
        /// <summary>
        /// Returns the exported object of the given type from the container.
        /// </summary>
        public static T Get<T>()
        {
            T exportedObject = default(T);
            // MEF throws ImportCardinalityMismatchException when zero or more than one export
            // matches T.
            exportedObject = Container.GetExportedValue<T>();
            return exportedObject;
        }

        /// <summary>
        /// Try to get an exported object from the container for the given
        /// type, and cast the object to the specified type.
        /// If there is no object of that type, a
        /// <see cref="CompositionException"/> is thrown.
        /// If there is a problem with the cast, a
        /// <see cref="CompositionException"/> is thrown.
        /// </summary>
        public static T GetObjectAs<T>(Type type)
             where T : class
        {
            T exportedObject = default(T);

            // Takes the first matching export and ignores any others. The object is created only
            // when Value is read.
            var exportBuilder = Container.GetExports(type, null, null).FirstOrDefault<System.Lazy<object, object>>();

            if (exportBuilder == null)
            {
                throw new CompositionException(string.Format("Not exports found for {0}", type.FullName));
            }

            // A failed as-cast gives null, which is reported as a CompositionException.
            exportedObject = exportBuilder.Value as T;
            if (exportedObject == default(T))
            {
                string message = string.Format("Cannot cast object of type {0} " +
                                               "to type {1}",
                                               exportBuilder.Value.GetType().FullName,
                                               typeof(T).FullName);
                throw new CompositionException(message);
            }
            return exportedObject;
        }

        /// <summary>
        /// Returns a collection of exported objects
        /// for the given type.
        /// If there are none of the requested type,
        /// an empty collection is returned.
        /// </summary>
        public static IEnumerable<T> GetMany<T>()
        {
            IEnumerable<T> values = Enumerable.Empty<T>();
            // Returns an empty sequence when nothing is exported, so the initial empty value is
            // always replaced.
            values = Container.GetExportedValues<T>();
            return values;
        }
        #endregion
    }
}
