#region Namespaces importing
using PCLStorage;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using ResImage = PosSmartDevices.MarkupExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using System.IO.Compression;

#endregion

namespace PosSmartDevices.Utilities
{
    /// <summary>
    /// Image manager for storing the online image locally and updating the path
    /// </summary>
    public class ImageManager 
    {
        /// <summary>
        /// Store images locally and update the loacl image path
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public static async Task StoreImagesLocallyAndUpdatePath(IEnumerable<ImageLoaderModel> models)
        {
            if (models == null || models.Count() == 0)
                return;
            // All models are assumed to share the first model's folder, and every image is written
            // there.
            IFolder folder = await NavigateToFolder(models.FirstOrDefault().TargetModelFolder);

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    foreach (var model in models)
                    {
                        // Print section items are keyed by their GUID, and everything else by
                        // Number. The key becomes the file name, with ".png" appended in
                        // SaveImage.
                        string id = (model is PrintSectionItem) ? (model as PrintSectionItem).GUID.ToString() : model.Number.ToString();
                        // SaveImage returns the placeholder path when the server answers with
                        // anything other than 200 or with an empty body. It returns null if the
                        // request throws.
                        model.BackgroundImage = await SaveImage(httpClient, folder, id, model.GetImagePath());
                    }
                }
            }
            catch (HttpRequestException)
            {
                
            }
        }

        /// <summary>
        /// Get a image stream from the resource based on the 
        /// specified resource path
        /// </summary>
        /// <param name="imageResourcePath"></param>
        /// <returns></returns>
        public static byte[] GetImageStreamFromResource(string imageResourcePath)
        {
            byte[] imageStream = null;
            // IsNullOrWhiteSpace already covers the empty case. A blank path returns null.
            if (string.IsNullOrEmpty(imageResourcePath) || string.IsNullOrWhiteSpace(imageResourcePath))
                return null;

            Assembly assembly;
            assembly = typeof(ImageManager).GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null for an unknown resource name, and Length then
            // throws.
            using (Stream stream = assembly.GetManifestResourceStream(imageResourcePath))
            {
                long length = stream.Length;
                imageStream = new byte[length];
                // A single Read call is assumed to fill the buffer, and the cast limits resources
                // to 2 GB.
                stream.Read(imageStream, 0, (int)length);               
            }
            return imageStream;
        }

        /// <summary>
        /// Get the default image file path
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<string> GetDefaultImagePath(string folderName)
        {
            string defaultImageFullPath = string.Empty;

            IFolder folder = await NavigateToFolder(folderName);
            defaultImageFullPath = await GetDefaultImagePath(folder);

            return defaultImageFullPath;
        }

        /// <summary>
        /// Get the default image file path
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static async Task<string> GetDefaultImagePath(IFolder folder)
        {
            // The placeholder is written to the folder once and then reused. A file already
            // present under this name is returned as is, whatever its contents.
            string defaultImageName = "NoImageFound.png";
            string defaultImageFullPath = string.Empty;
            
            string defaultImageResourcefilePath = ResImage.ImageResourceExtension.GetImagePath(defaultImageName);
            // The embedded resource is read on every call, even when the file already exists.
            byte[] defaultImageStream = GetImageStreamFromResource(defaultImageResourcefilePath);

            ExistenceCheckResult exist = await folder.CheckExistsAsync(defaultImageName);
            if (exist == ExistenceCheckResult.NotFound)
                defaultImageFullPath = await SaveImage(defaultImageStream, folder, defaultImageName);
            else
                defaultImageFullPath = folder.Path + "/" + defaultImageName;

            return defaultImageFullPath;
        }

        /// <summary>
        /// Store images locally and update the loacl image path with zip file
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public static async Task StoreImagesLocallyAndUpdatePath(IEnumerable<ImageLoaderModel> models, Guid posGuid, int PageSize, int PageIndex)
        {
            if (models == null || models.Count() == 0)
                return;

            //if model is Group or Curency or Material then call Api otherwise return
            ImageLoaderModel firstmodel = models.FirstOrDefault();
            // Batch zip downloads exist only for groups, currencies and materials. Other item
            // types are left untouched.
            if (!(firstmodel is Group || firstmodel is CurrencyItem || firstmodel is Material))
                return;

            string defaultImageFullPath = string.Empty;
            string apiURL = firstmodel.GetImageListUrl();
            string baseURL = Configuration.ServerRootUrl;
            string folderName = firstmodel.TargetModelFolder;

            //if base address and api url are null or empty then return
            if (string.IsNullOrEmpty(baseURL) || string.IsNullOrEmpty(apiURL)) return;

            // The server URL template takes the POS GUID as {0}, the page size as {1} and the page
            // index as {2}, for example 20 and 0 for the first page of twenty.
            string url = string.Format(apiURL, posGuid,PageSize,PageIndex);

            defaultImageFullPath = await GetDefaultImagePath(folderName);
            IFolder folder = await NavigateToFolder(folderName);

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseURL);
                    client.Timeout = new TimeSpan(0, 0, 200); // 200 seconds
                    DateTime imageStartTime = DateTime.Now;
                    DateTime imageEndTime = DateTime.Now;

                    imageStartTime = DateTime.Now;

                    // Awaits the request. The 200-second timeout surfaces here as an exception,
                    // which the catch below absorbs.
                    HttpResponseMessage response = await client.GetAsync(url);
                    var streamTask = response.Content.ReadAsStreamAsync();

                    imageEndTime = DateTime.Now;
                    var imageTimeSpan = imageEndTime - imageStartTime;

                    if (response.IsSuccessStatusCode)
                    {
                        Stream stream = streamTask.Result;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            //copy the http response stream to a local memory stream for further processing
                            stream.CopyTo(ms);
                            using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Read))
                            {
                                //loop through all the image entries and save the images one by one
                                foreach (var entry in zipArchive.Entries)
                                {
                                    // Only entries whose name has no folder part, drive separator
                                    // or dot-only segment are written. This keeps every file
                                    // inside the target folder whatever names the server puts in
                                    // the archive.
                                    if (!IsPlainFileName(entry.FullName))
                                        continue;

                                    using (Stream imageStream = entry.Open())
                                    {
                                        string[] imageFullName = entry.FullName.Split('.');
                                        // The entry name must be "<guid>.<ext>": the part before
                                        // the first dot is parsed as the item's GUID. A name that
                                        // is not a GUID throws a FormatException, which the outer
                                        // catch swallows, so the remaining entries are not
                                        // processed.
                                        var modelGuid = new Guid(imageFullName[0]);
                                        IEnumerable<ImageLoaderModel> qresult;

                                        // set the image path on the model
                                        if (firstmodel is Group)
                                            qresult = models.Where(m => (m as Group).GroupGuid == modelGuid);
                                        else if (firstmodel is CurrencyItem)
                                            qresult = models.Where(m => (m as CurrencyItem).CurGUID == modelGuid);
                                        else
                                            qresult = models.Where(m => (m as Material).GUID == modelGuid);

                                        // Entries with no matching item are skipped without being
                                        // saved. If several items share a GUID, only the first one
                                        // gets the path.
                                        if (qresult.Count() > 0)
                                        {
                                            ImageLoaderModel model = qresult.First();
                                            // Files are saved under the entry's own name,
                                            // extension included, so a later batch with the same
                                            // name overwrites the earlier file.
                                            model.BackgroundImage = await SaveImage(folder, entry.FullName, imageStream);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //if there is a scenario where there are no images for the model set the default image as the image path
                IEnumerable<ImageLoaderModel> noImagemodelList = models.Where(m => string.IsNullOrEmpty(m.BackgroundImage) || string.IsNullOrWhiteSpace(m.BackgroundImage));
                foreach (var model in noImagemodelList)
                {
                    model.BackgroundImage = defaultImageFullPath;
                }

            }
            catch (Exception)
            {
                // catch time-out exception and WebException
            }
        }

        /// <summary>
        /// Store images locally and update the loacl image path
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task<bool> StoreImagesLocallyAndUpdatePath(ImageLoaderModel model, Guid posGuid, int PageSize, int PageIndex)
        {
            bool result = false;
            // The guard only returns when the model is null. The type test never changes the
            // outcome, so any non-null model goes on, and a currency item downloads its images
            // without storing any path.
            if (model == null && !(model is Group || model is CurrencyItem || model is Material)) return result;

            string apiURL = model.GetImageListUrl();
            string baseURL = Configuration.ServerRootUrl;
            //if base address and api url are null or empty then return
            if (string.IsNullOrEmpty(baseURL) || string.IsNullOrEmpty(apiURL)) return false;

            string tableName = string.Empty;
            string whereCondition = string.Empty;
            string defaultImageFullPath = string.Empty;
            string folderName = model.TargetModelFolder;
            System.Text.StringBuilder sqlCmd = new System.Text.StringBuilder();

            defaultImageFullPath = await GetDefaultImagePath(folderName);
            IFolder folder = await NavigateToFolder(folderName);
            

            //testing update image
            List<MaterialImage> matImageList = new List<MaterialImage>();
            List<GroupImage> groupImageList = new List<GroupImage>();

            try
            {
                string url = string.Format(apiURL, posGuid, PageSize, PageIndex);

                // set the table name and where condition as per the model
                if (model is Group)
                {
                    tableName = "Groups";
                    whereCondition = "GroupGuid = '{0}'";

                }
                else if (model is CurrencyItem)
                {
                    whereCondition = "CurGUID = '{0}'";
                    tableName = "CurrencyItem";
                }
                else
                {
                    whereCondition = "GUID = '{0}'";
                    tableName = "Material";
                }


                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseURL);
                    client.Timeout = new TimeSpan(0, 0, 200); // 200 seconds

                    HttpResponseMessage response = await client.GetAsync(url);
                    var streamTask = response.Content.ReadAsStreamAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        Stream stream = streamTask.Result;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            //copy the http response stream to a local memory stream for further processing
                            stream.CopyTo(ms);
                            using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Read))
                            {
                                //loop through all the image entries and save the images one by one
                                foreach (var entry in zipArchive.Entries)
                                {
                                    if (!IsPlainFileName(entry.FullName))
                                        continue;

                                    string modelBackgroundImage;
                                    using (Stream imageStream = entry.Open())
                                    {
                                        //determine the model guid
                                        string[] imageFullName = entry.FullName.Split('.');

                                        // The GUID is parsed before the image is saved, so a name
                                        // that is not a GUID aborts the whole batch, and nothing
                                        // is written to the database.
                                        var modelGuid = new Guid(imageFullName[0]);

                                        //save the image
                                        modelBackgroundImage = await SaveImage(folder, entry.FullName, imageStream);

                                        if (model is Material)
                                            matImageList.Add(new MaterialImage(modelGuid, modelBackgroundImage));
                                        else if (model is Group)
                                            groupImageList.Add(new GroupImage(modelGuid, modelBackgroundImage));
                                    }
                                }
                            }
                        }
                    }
                }

                // Database paths are written in one call after all entries are saved. If an
                // exception happens earlier, the files stay on disk but no rows change.
                bool updateResult;
                //Update image path into sqitelite material and group table
                if (model is Material && (matImageList != null && matImageList.Count > 0))
                    updateResult = MaterialsService.AddImageAll(matImageList);
                else if (model is Group && (groupImageList != null && groupImageList.Count > 0))
                    updateResult = GroupsService.AddImageAll(groupImageList);

                         
                //return result
                result = true;
            }
            catch (Exception)
            {
                // catch time-out exception and WebException
            }

            return result;
        }

        /// <summary>
        /// Store new images locally and update the loacl image path
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task<bool> StoreNewImagesLocallyAndUpdatePath(ImageLoaderModel model, Guid posGuid, int PageSize, int PageIndex,string dataAction)
        {
            bool result = false;

            // Same guard as above: only a null model returns early.
            if (model == null && !(model is Group || model is CurrencyItem || model is Material)) return result;

            string tableName = string.Empty;
            string sqlCmdUpdate = "UPDATE {0} SET BackgroundImage = '{1}' where {2};";
            string whereCondition = string.Empty;
            string defaultImageFullPath = string.Empty;
            
            string apiURL = model.GetImageNewListUrl();
            string baseURL = Configuration.ServerRootUrl;
            string folderName = model.TargetModelFolder;            
            System.Text.StringBuilder sqlCmd = new System.Text.StringBuilder();

            //if base address and api url are null or empty then return
            if (string.IsNullOrEmpty(baseURL) || string.IsNullOrEmpty(apiURL)) return result;

            string url = string.Format(apiURL, posGuid, PageSize, PageIndex);
            defaultImageFullPath = await GetDefaultImagePath(folderName);

            IFolder folder = await NavigateToFolder(folderName);


            //testing update image
            List<MaterialImage> matImageList = new List<MaterialImage>();

            // The paging values and the data action go in the POST body as well as in the URL. The
            // device identifier is added only when current device info is available.
            RequestParameter parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.intFld1 = PageSize;
            parameter.intFld2 = PageIndex;
            parameter.strFld1 = dataAction;

            //Get device id from device info
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            DeviceInfo currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;
            try
            {
                // set the table name and where condition as per the model
                if (model is Group)
                {
                    tableName = "Groups";
                    whereCondition = "GroupGuid = '{0}'";

                }
                else if (model is CurrencyItem)
                {
                    whereCondition = "CurGUID = '{0}'";
                    tableName = "CurrencyItem";
                }
                else
                {
                    whereCondition = "GUID = '{0}'";
                    tableName = "Material";
                }


                using (HttpClient client = new HttpClient())
                {
                    string jsonData = JsonConvert.SerializeObject(parameter);
                    HttpJsonContent httpContent = new HttpJsonContent(jsonData);

                    client.BaseAddress = new Uri(baseURL);
                    client.Timeout = new TimeSpan(0, 0, 200); // 200 seconds

                    HttpResponseMessage response = await client.PostAsync(url, httpContent);
                    var streamTask = response.Content.ReadAsStreamAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        Stream stream = streamTask.Result;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            //copy the http response stream to a local memory stream for further processing
                            stream.CopyTo(ms);
                            using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Read))
                            {
                                //loop through all the image entries and save the images one by one
                                foreach (var entry in zipArchive.Entries)
                                {
                                    if (!IsPlainFileName(entry.FullName))
                                        continue;

                                    string modelBackgroundImage;
                                    Guid modelGuid;
                                    using (Stream imageStream = entry.Open())
                                    {
                                        //determine the model guid
                                        string[] imageFullName = entry.FullName.Split('.');

                                        // Each row is updated as soon as its file is saved, so a
                                        // failure partway through leaves the earlier rows updated.
                                        modelGuid = new Guid(imageFullName[0]);

                                        //save the image
                                        modelBackgroundImage = await SaveImage(folder, entry.FullName, imageStream);
                                    }

                                    if (!string.IsNullOrEmpty(modelBackgroundImage))
                                        MaterialsService.UpdateImagePath(string.Format(sqlCmdUpdate, tableName, modelBackgroundImage.Replace("'", "''"), string.Format(whereCondition, modelGuid)));

                                }
                            }
                        }
                    }
                }
                result = true;
            }

            catch (Exception)
            {
                // catch time-out exception and WebException
                result = false;
            }

            // True when the run completes without an exception, false otherwise.
            return result;
        }

        /// <summary>
        /// Store default images locally and update the loacl image path for missing item
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task<bool> SetDefaultImagePath(ImageLoaderModel model, List<Guid> matGuid = null)
        {
            bool result = false;

            // return from the method if model is null or type is model
            if (model == null && !(model is Group || model is CurrencyItem || model is Material)) return result;

            string folderName = model.TargetModelFolder;
            try
            {

                string defaultImageFullPath = await GetDefaultImagePath(folderName);
                if (!string.IsNullOrEmpty(defaultImageFullPath))
                {
                    // set the image path with the defaultImage path
                    if (model is Material)
                        result = MaterialsService.SetDefaultImagePath(defaultImageFullPath, null, matGuid);
                    else if (model is Group)
                        result = GroupsService.SetDefaultImagePath(defaultImageFullPath, null, matGuid);

                }
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the exception's stack trace to this line.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Set image path for Material and Group
        /// </summary>
        /// <param name="model">Material or Group</param>
        public static async void SetImagePath(dynamic model)
        {
            dynamic folder = await ImageManager.NavigateToFolder(model.TargetModelFolder);
            // The path assumes an image saved as "<Number>.png", the name used by the single-image
            // download.
            model.BackgroundImage = string.Format("{0}/{1}", folder.Path, model.Number + ".png");
        }

        /// <summary>
        /// Get a specified folder in the mobile phone
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<IFolder> NavigateToFolder(string folderName)
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            // OpenIfExists makes this safe to call repeatedly. The folder is created on first use
            // and reused afterwards.
            IFolder folder = await rootFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);

            return folder;
        }

        /// <summary>
        /// Create a specified folder in the mobile phone
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<IFolder> CreateFolder(string folderName)
        {
            IFolder folder = FileSystem.Current.LocalStorage;
            // ReplaceExisting discards any existing folder of that name along with its contents.
            folder = await folder.CreateFolderAsync(folderName, CreationCollisionOption.ReplaceExisting);
            return folder;
        }

        /// <summary>
        /// Delete a specified folder in the mobile phone
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteFolder(string folderName)
        {
            bool result = false;
            try
            {
                // GetFolderAsync throws when the folder is missing. That exception is caught
                // below, so a missing folder returns false.
                IFolder folder = await GetFolder(folderName);
                await folder.DeleteAsync();
                result = true;
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Is specified folder exits in the mobile phone
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<bool> IsFolderExist(string folderName)
        {
            bool result = false;
            try
            {
                IFolder folder = FileSystem.Current.LocalStorage;
                ExistenceCheckResult checkResult = await folder.CheckExistsAsync(folderName);

                // Returns true only for a folder. A file with the same name counts as absent.
                if (checkResult == ExistenceCheckResult.FolderExists)
                    result = true;
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Get a specified folder in the mobile phone
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static async Task<IFolder> GetFolder(string folderName)
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            IFolder folder = await rootFolder.GetFolderAsync(folderName);

            return folder;
        }

        /// <summary>
        /// Delete a specified file in the mobile phone
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="rootFolder"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteFile(string fileName, IFolder rootFolder = null)
        {
            IFolder folder = rootFolder != null ? rootFolder : FileSystem.Current.LocalStorage;
            // Only a file is deleted. A folder of that name, or a missing name, returns false.
            ExistenceCheckResult exist = await folder.CheckExistsAsync(fileName);

            if (exist == ExistenceCheckResult.FileExists)
            {
                IFile file = await folder.GetFileAsync(fileName);
                await file.DeleteAsync();

                return true;
            }

            return false;
        }

        /// <summary>
        /// With the image buffer to save an image and return the image full path
        /// </summary>
        /// <param name="imageBuffer"></param>
        /// <param name="folder"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static async Task<string> SaveImage(byte[] imageBuffer, IFolder folder, string imageName)
        {
            // ReplaceExisting truncates any previous file, so a shorter new image leaves no
            // trailing bytes.
            IFile file = await folder.CreateFileAsync(imageName, CreationCollisionOption.ReplaceExisting);

            using (Stream fileHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                await fileHandler.WriteAsync(imageBuffer, 0, imageBuffer.Length);

                return file.Path;
            }
        }

        /// <summary>
        /// Whether the name is a single file name without any folder part
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name.IndexOfAny(new[] { '/', '\\', ':' }) < 0
                && name != "."
                && name != ".."
                && name == Path.GetFileName(name);
        }

        /// <summary>
        /// With the input stream of the image to save an image and return the image full path
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="imageName"></param>
        /// <param name="inputSrream"></param>
        /// <returns></returns>
        private static async Task<string> SaveImage(IFolder folder, string imageName, Stream inputSrream)
        {
            string filePath = string.Empty;
            // A null stream returns an empty string, which callers treat as "no image".
            if (inputSrream != null)
            {                
                //stream stream to byte[]
                byte[] imageBuffer;
                using (MemoryStream ms = new MemoryStream())
                {
                    // Buffered in memory first so the length is known before the file is created.
                    inputSrream.CopyTo(ms);
                    imageBuffer = ms.ToArray();
                }

                IFile file = await folder.CreateFileAsync(imageName, CreationCollisionOption.ReplaceExisting);

                using (Stream fileHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    await fileHandler.WriteAsync(imageBuffer, 0, imageBuffer.Length);

                    filePath = file.Path;
                }

            }

            return filePath;
        }

        /// <summary>
        /// With the specified image URL to save an image and return the image full path
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="folder"></param>
        /// <param name="imageName"></param>
        /// <param name="imageUrl"></param>
        /// <returns></returns>
        private static async Task<string> SaveImage(HttpClient httpClient, IFolder folder, string imageName, string imageUrl)
        {
            // Starts from the placeholder path so that a non-200 response or an empty body still
            // gives the item an image.
            string filePath = await GetDefaultImagePath(folder);

            // default image image value
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(imageUrl);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    byte[] imageBuffer = await httpResponse.Content.ReadAsByteArrayAsync();

                    if (imageBuffer != null && imageBuffer.Length > 0)
                    {
                        IFile file = await folder.CreateFileAsync(imageName + ".png", CreationCollisionOption.ReplaceExisting);

                        using (Stream fileHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                        {
                            await fileHandler.WriteAsync(imageBuffer, 0, imageBuffer.Length);

                            filePath = file.Path;
                        }
                    }
                }

                return filePath;
            }
            catch (IOException)
            {

            }
            catch (Exception)
            {

            }
            // Reached only through an exception, and only after the placeholder was already
            // prepared. Null means the request or the write failed.
            return null;
        }
    }
}
