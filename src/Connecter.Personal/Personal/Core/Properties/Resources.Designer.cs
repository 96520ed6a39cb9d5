using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Connecter.Personal.Core.Properties
{
   [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
   [DebuggerNonUserCode]
   internal class Resources
   {
      private static ResourceManager resourceMan;
      private static CultureInfo resourceCulture;

      internal Resources()
      {
      }

      [EditorBrowsable(EditorBrowsableState.Advanced)]
      internal static ResourceManager ResourceManager
      {
         get
         {
            if (ReferenceEquals(resourceMan, null))
            {
               ResourceManager manager = new ResourceManager("Connecter.Personal.Core.Properties.Resources", typeof(Resources).Assembly);
               resourceMan = manager;
            }

            return resourceMan;
         }
      }

      [EditorBrowsable(EditorBrowsableState.Advanced)]
      internal static CultureInfo Culture
      {
         get
         {
            return resourceCulture;
         }
         set
         {
            resourceCulture = value;
         }
      }

      internal static byte[] cache_db
      {
         get
         {
            object obj = ResourceManager.GetObject("cache_db", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] cache_thumbnails_db
      {
         get
         {
            object obj = ResourceManager.GetObject("cache_thumbnails_db", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] default_db
      {
         get
         {
            object obj = ResourceManager.GetObject("default_db", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] material_thumbnails_cache
      {
         get
         {
            object obj = ResourceManager.GetObject("material_thumbnails_cache", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] revit_thumbnails_cache
      {
         get
         {
            object obj = ResourceManager.GetObject("revit_thumbnails_cache", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] webproducts_db
      {
         get
         {
            object obj = ResourceManager.GetObject("webproducts_db", resourceCulture);
            return (byte[])obj;
         }
      }

      internal static byte[] webproducts_empty_db
      {
         get
         {
            object obj = ResourceManager.GetObject("webproducts_empty_db", resourceCulture);
            return (byte[])obj;
         }
      }
   }
}
