/*
 * Caches values as XML text files in a "Cache" folder under the app's local storage, with one file
 * per key named Key plus ".txt", so "user" maps to Cache/user.txt. SaveValue serializes with
 * XmlSerializer and overwrites any earlier file. GetValue reads the file back with the same
 * serializer type, and DeleteValue removes it. Each method opens the folder with OpenIfExists,
 * which creates it on first use. Errors are swallowed throughout, so a failed save is silent and a
 * failed or missing read yields default(T).
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Xml.Linq;
using PCLStorage;
namespace DraviMex.Common
{
    public class DataStorageService
    {
        /// <summary>
        /// T must be serializable by XmlSerializer, and GetValue must later be called with the same
        /// T for the stored text to deserialize.
        /// </summary>
        public async Task SaveValue<T>(string Key, T ValueToSave)
        {
            try
            {
                var doc = new XDocument();
                using (var writer = doc.CreateWriter())
                {
                    var serializer =
                        new XmlSerializer(typeof(T));
                    serializer.Serialize(writer, ValueToSave);
                }
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                IFolder folder = await rootFolder.CreateFolderAsync("Cache",
                        CreationCollisionOption.OpenIfExists);
                IFile file = await folder.CreateFileAsync(Key + ".txt",
                                                   CreationCollisionOption.ReplaceExisting);

                await file.WriteAllTextAsync(doc.ToString());
            }
            catch (Exception ex)
            {

            }
        }

        public async Task<T> GetValue<T>(string Key)
        {
            try
            {
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                IFolder folder = await rootFolder.CreateFolderAsync("Cache",
                        CreationCollisionOption.OpenIfExists);
                ExistenceCheckResult isFileExists = await folder.CheckExistsAsync(Key + ".txt");
                // Any check result other than NotFound, including a folder with that name, goes on
                // to open the file.
                if (!isFileExists.ToString().Equals("NotFound"))
                {
                    try
                    {
                        // OpenIfExists opens the existing file without truncating it, so its text
                        // can still be read.
                        IFile file = await folder.CreateFileAsync(Key + ".txt",
                                                           CreationCollisionOption.OpenIfExists);
                        string xmlString = await file.ReadAllTextAsync();
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        var obj = serializer.Deserialize(new StringReader(xmlString));
                        return (T)obj;
                    }
                    catch (Exception ex)
                    {
                        return default(T);
                    }
                }
                else
                {
                    return default(T);
                }
            }
            catch (Exception ex)
            {


            }
            return default(T);
        }

        /// <summary>
        /// Because this is async void, the call cannot be awaited. The file may still exist when it
        /// returns, and any failure never reaches the caller.
        /// </summary>
        public async void DeleteValue(string Key)
        {
            try
            {
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                IFolder folder = await rootFolder.CreateFolderAsync("Cache",
                        CreationCollisionOption.OpenIfExists);
                ExistenceCheckResult isFileExists = await folder.CheckExistsAsync(Key + ".txt");
                if (!isFileExists.ToString().Equals("NotFound"))
                {
                    try
                    {
                        IFile file = await folder.CreateFileAsync(Key + ".txt",
                                                   CreationCollisionOption.OpenIfExists);
                        await file.DeleteAsync();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
