/*
 * Static entry points that resolve parts from the MEF container owned by ViewModelRepository;
 * Initialize and Reset pass straight through to that repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;

namespace Connecter.Composition
{
    public class CompositionCore
    {
        internal static CompositionContainer Container { get { return ViewModelRepository.Instance.Resolver.Container; } }

        internal static void Initialize()
        {
            ViewModelRepository.EnsureContainer();
        }

        internal static void Reset()
        {
            ViewModelRepository.Reset();
        }

        /// <summary>Retrieves a type-safe value of requested type.</summary>
        public static T Get<T>()
        {
            T result = default(T);

            // GetExportedValue throws unless exactly one export matches T.
            result = Container.GetExportedValue<T>();

            return result;
        }



        /// <summary>Retrieves a type-safe value of requested type.</summary>
public static T GetObjectAs<T>(Type type) where T : class
{
    T result = default(T);

    // When several exports match, only the first is used, and its lazy value is created on the
    // next line.
    Lazy<object, object> latest = Container.GetExports(type, null, null).FirstOrDefault();

    if (latest == null)
    {
        throw new CompositionException($"Not exports found for {type.FullName}");
    }

    result = latest.Value as T;

    // Reaching here means the export's value could not be cast to T.
    if (result == null)
    {
        string error = string.Format("Cannot cast object of type {0} to type {1}", latest.Value.GetType().FullName, typeof(T).FullName);
        throw new CompositionException(error);
    }

    return result;
}

public static IEnumerable<T> GetMany<T>()
{
    IEnumerable<T> results = Enumerable.Empty<T>();

    // Returns every export of T; when there are none the sequence is empty.
    results = Container.GetExportedValues<T>();

    return results;
}
}
}
