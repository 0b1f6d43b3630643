/*
 * Stores objects as JSON text files in the app's personal folder, one file per name, and reads
 * them back. Every read and write uses the same JsonSerializerSettings, which the constructor
 * builds with the library date format and a container-type converter, so files written by Save
 * load back through Load and Populate. Load returns null, and Populate leaves its target
 * unchanged, when the file is missing or cannot be read or parsed; Save discards its own failures.
 * SaveFileFromStreamAsync instead wraps any failure in NorsaLixException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Utils.Converters;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class DataPersistenceServiceAndroidImpl : IDataPersistenceService
    {
        private string DocumentsPath
        {
            // This is evaluated on each access, and every method combines the given name with this
            // folder, so names act as relative paths.
            get { return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        private JsonSerializerSettings JsonSerializerSettings
        {
            get; set;
        }

        public DataPersistenceServiceAndroidImpl()
        {
            JsonSerializerSettings = new JsonSerializerSettings();
            // Dates are written and parsed with this one format string, so a stored date in any
            // other format fails to parse.
            JsonSerializerSettings.DateFormatString = DefaultSettings.DateTimeFormat;
            JsonSerializerSettings.Converters.Add(new JsonStringToContainerTypeConverter());
        }

        /// <summary>
        /// Returns null both when the file is missing and when reading or deserializing fails, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public  T Load<T>(string name) where T : class
        {
            var path = Path.Combine(DocumentsPath, name);
            if (File.Exists(path))
            {
                try 
                {
                    var text = File.ReadAllText(path);
                    T data = JsonConvert.DeserializeObject<T>(text, JsonSerializerSettings);
                    return data;
                }
                catch(Exception e)
                {
                    return default(T);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Fills an existing object in place from the stored JSON; properties that are absent from
        /// the file keep their current values.
        /// </summary>
        public void Populate<T>(string name, object target) where T : class
        {
            var path = Path.Combine(DocumentsPath, name);
            if (File.Exists(path))
            {
                try 
                {
                    var text = File.ReadAllText(path);
                    JsonConvert.PopulateObject(text, target, JsonSerializerSettings);
                }
                catch(Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Overwrites any existing file with that name; serialization and IO errors are caught and
        /// dropped, so a failed save goes unreported.
        /// </summary>
        public void Save<T>(string name, T data)
        {
            try
            {
                var path = Path.Combine(DocumentsPath, name);
                var text = JsonConvert.SerializeObject(data, JsonSerializerSettings);
                File.WriteAllText(path, text);
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// A name with no file behind it is a no-op; IO errors here are not caught and reach the
        /// caller.
        /// </summary>
        public void Delete(string name)
        {
            var path = Path.Combine(DocumentsPath, name);
            
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public async Task<string> SaveFileFromStreamAsync(Stream stream, string localFilename)
        {
            try
            {
                var filePath = Path.Combine(DocumentsPath, localFilename);

                // File.Create truncates an existing file of the same name, and the source stream
                // is copied from its current position to its end.
                var fileStream = File.Create(filePath);
                await stream.CopyToAsync(fileStream);
                fileStream.Close();


                // Returns the full path, not just the name that was passed in.
                return filePath;
            }
            catch(Exception ex)
            {
                // Any failure surfaces as NorsaLixException with the cause attached.
                throw new NorsaLixException("Unable to download file", ex);
            }
        }

        /// <summary>
        /// Lists only the files directly in the folder, not its subfolders, and returns names
        /// without the directory part.
        /// </summary>
        public List<string> GetAllFiles()
        {
            List<string> attachmentPaths = new List<string>();
            DirectoryInfo attachmentDirInfo = new DirectoryInfo(DocumentsPath);
            //assign the attachment files to file info array
            FileInfo[] files = attachmentDirInfo.GetFiles();
            foreach (FileInfo file in files)
            {
                attachmentPaths.Add(file.Name);
            }
            return attachmentPaths;
        }
    }
}
