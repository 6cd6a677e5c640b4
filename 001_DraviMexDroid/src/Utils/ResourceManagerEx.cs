using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DraviMex.Droid.Utils
{
    internal static class ResourceManagerEx
    {
        internal static int IdFromTitle(string title, Type type)
        {
            //Because of Xml attributes we can't have dots in the file name, 

            //but Android uses dots in the of the props representing directories, 

            //so we have this static helper that converts from title to resource Id.
            string name = Path.GetFileNameWithoutExtension(title);
            // A name with no matching field gives 0 instead of throwing, e.g. "logo.png" becomes
            // "logo".
            int id = (int)GetId(type, name);
            return id;
        }
        
        private static int GetId(Type type, string propertyName)
        {

            // Only public fields are searched; the name match is case-sensitive.
            FieldInfo[] fieldInfoArr = type.GetFields();

            FieldInfo requiredProperty = (from p in fieldInfoArr

                                          where p.Name == propertyName

                                          select p).FirstOrDefault();

            if (requiredProperty != null)

            {

                // For a static field the object argument is ignored.
                int id = (int)requiredProperty.GetValue(type);

                return id;

            }

            return 0;

        }
    }
}
