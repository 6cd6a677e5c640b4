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
            return GetId(type, name);
        }
        
        private static int GetId(Type type, string fieldName)
        {

            // Only public fields are searched; the name match is case-sensitive.
            FieldInfo[] fields = type.GetFields();

            FieldInfo requiredField = (from f in fields

                                       where f.Name == fieldName

                                       select f).FirstOrDefault();

            if (requiredField != null)

            {

                // For a static field the object argument is ignored.
                return (int)requiredField.GetValue(type);

            }

            return 0;

        }
    }
}
