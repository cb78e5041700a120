/*
 * Wraps JSON calls to a REST service for a Xamarin.Forms app, typed by a request type TInput and a
 * response type TResult. The public wrappers (GetAllAsync, GetAsync, SaveAsync, SaveAllAsync) can
 * show a progress popup and then call a worker method. The worker builds the URL, sends the
 * request through HttpJsonClient and deserializes the body with Json.NET. The wrapper hides the
 * popup again in a finally block. Workers map status codes: 401 navigates to the launch page, 426
 * shows a version toast and raises IncompatibleVersionException, and most other failures give a
 * default or empty result.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PosSmartDevices;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Exceptions;
using PosSmartDevices.Utilities;
using PosSmartDevices.Resources;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RestClient.Client
{
    /// <summary>
    /// TInput is used only for request bodies sent by the save methods. Every response body is
    /// deserialized into TResult, or into a List of TResult for the list methods.
    /// </summary>
    public class ApiClient <TInput,TResult>
    {
        private string _webServiceUrl;
        /// <summary>
        /// Only SaveObjectAsync uses this shared client. The GET workers create a new
        /// HttpJsonClient on each call.
        /// </summary>
        private HttpJsonClient _httpClient = new HttpJsonClient();
        /// <summary>
        /// Each wrapper assigns this field before its call and sets it back to null in its finally
        /// block, so it holds a manager only while a wrapped request is running.
        /// </summary>
        private ProgressBarManger _progressBarManager { get; set; }

        public string WebServiceUrl
        {
            get
            {
                // The getter reloads Configuration.ServerRootUrl on every read, so a value
                // assigned through the setter is replaced at the next read.
                _webServiceUrl = Configuration.ServerRootUrl;
                return _webServiceUrl;
            }
            set
            {
                _webServiceUrl = value;
            }
        }

        /// <summary>
        /// make ajax call to get a list of objects
        /// </summary>
        /// <param name="uri">relative path of the web service</param>
        /// <param name="includeBaseURL">identify whether to append base URL to relative path URL</param>
        public async Task<List<TResult>> GetAllAsync(string uri, bool includeBaseURL = true,bool showProgressBar=true)
        {
            if (showProgressBar)
            {
                _progressBarManager = new ProgressBarManger();
                _progressBarManager.ShowProgressBar(AppResources.PleaseWaiting);
            }
            // The progress bar is hidden in the finally block even if this call throws. The same
            // holds for the other wrappers.
            List<TResult> result;
            try
            {
                // The call is awaited inside the try, so the finally block runs only after the
                // request has finished or failed.
                result = await GetAllObjectAsync(uri, includeBaseURL);
            }
            finally
            {
                if (showProgressBar && _progressBarManager != null)
                {
                    _progressBarManager.HideProgressBar();
                    _progressBarManager = null;
                }
            }
            return result; 
        }

        /// <summary>
        /// Returns an empty list, never null, when the status is not 200 or when the call is
        /// redirected to login. It can still return null if the body itself is the JSON literal
        /// null.
        /// </summary>
        public async Task<List<TResult>> GetAllObjectAsync(string uri, bool includeBaseURL = true)
        {

            HttpJsonClient httpClient = new HttpJsonClient();
            string fullUrl = string.Empty;
            List<TResult> taskModels = new List<TResult>();

            try
            {
                // The strings are joined as they are, with no slash added. For example, a root
                // ending in "/" plus "api/items" gives the root directly followed by "api/items".
                fullUrl = includeBaseURL ? WebServiceUrl + uri : uri;

                // The second argument is always true here, whatever includeBaseURL is.
                var response = await httpClient.GetAsynchronous(fullUrl, true);
                // Both checks must pass, so any success code other than 200, such as 204, falls
                // through and returns the empty list.
                if (response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    taskModels = JsonConvert.DeserializeObject<List<TResult>>(content);

                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // GotoLoginPage is not awaited, so this method returns the empty list while
                    // the navigation is still running.
                    GotoLoginPage();
                }
                else if (response.StatusCode == HttpStatusCode.UpgradeRequired)
                {
                    // HandleUpgradRequiredResponse always throws IncompatibleVersionException. The
                    // first catch rethrows it, so the list is never returned on a 426.
                    await HandleUpgradRequiredResponse(response);
                }
            }
            catch (IncompatibleVersionException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return taskModels;
        }

        /// <summary>
        /// make ajax call to get a single object
        /// </summary>
        /// <param name="uri">relative path of the web service</param>
        public async Task<TResult> GetAsync(string uri,bool includebaseUrl=true,bool showProgressBar = true)
        {
            if (showProgressBar)
            {
                _progressBarManager = new ProgressBarManger();
                _progressBarManager.ShowProgressBar(AppResources.PleaseWaiting);
            }
            try
            {
                return await GetObjectAsync(uri,includebaseUrl);
            }
            finally
            {
                if (showProgressBar && _progressBarManager != null)
                {
                    _progressBarManager.HideProgressBar();
                    _progressBarManager = null;
                }
            }
        }

        /// <summary>
        /// Returns default(TResult) for any unhandled status, for 401, and for a null response.
        /// Exceptions, including the version exception, reach the caller.
        /// </summary>
        public async Task<TResult> GetObjectAsync(string uri, bool includebaseUrl = true)
        {
            HttpJsonClient httpClient = new HttpJsonClient();
            string fullUrl = string.Empty;
            string errror = string.Empty;

            try
            {
                fullUrl = includebaseUrl ? WebServiceUrl + uri : uri;
                // Unlike GetAllObjectAsync, this passes includebaseUrl as the second argument, so
                // absolute-URL calls send false.
                var response = await httpClient.GetAsynchronous(fullUrl,includebaseUrl);
                if (response != null)
                {
                    if (response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TResult>(content);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        GotoLoginPage();
                    }
                    else if (response.StatusCode == HttpStatusCode.UpgradeRequired)
                    {
                            await HandleUpgradRequiredResponse(response);
                    }
                    else if ((response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.NotFound) && !includebaseUrl)
                    {
                        string errorMessage = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TResult>(errorMessage);
                    }
                }
            }
            catch (IncompatibleVersionException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                errror = ex.Message;
                throw ex;
            }

            return default(TResult);
        }

        /// <summary>
        /// save new or update an object
        /// </summary>
        /// <param name="data">model to save or update</param>
        public async Task<TResult> SaveAsync(TInput data, string uri, bool includebaseUrl = true, bool showProgressBar = true)
        {
            if (showProgressBar)
            {
                _progressBarManager = new ProgressBarManger();
                _progressBarManager.ShowProgressBar(AppResources.PleaseWaiting);
            }
            try
            {
                return await SaveObjectAsync(data, uri,includebaseUrl);
            }
            finally
            {
                if (showProgressBar && _progressBarManager != null)
                {
                    _progressBarManager.HideProgressBar();
                    _progressBarManager = null;
                }
            }
        }


        /// <summary>
        /// This always uses the base URL, because no includebaseUrl value is passed on to
        /// SaveObjectAsync.
        /// </summary>
        public async Task<TResult> SaveAllAsync(IEnumerable<TInput> data, string uri, bool showProgressBar = true)
        {
            if (showProgressBar)
            {
                _progressBarManager = new ProgressBarManger();
                _progressBarManager.ShowProgressBar(AppResources.PleaseWaiting);
            }
            try
            {
                return await SaveObjectAsync(data, uri);
            }
            finally
            {
                if (showProgressBar && _progressBarManager != null)
                {
                    _progressBarManager.HideProgressBar();
                    _progressBarManager = null;
                }
            }
        }

        /// <summary>
        /// The parameter is typed object, so it accepts both a single TInput and a sequence of
        /// them. Either one is serialized whole into one POST body.
        /// </summary>
        private async Task<TResult> SaveObjectAsync(object data, string uri, bool includebaseUrl = true)
        {
            // Serialization happens before the try block. A serialization exception therefore
            // reaches the caller instead of being turned into default(TResult).
            string jsonData = JsonConvert.SerializeObject(data);
            HttpJsonContent httpContent = new HttpJsonContent(jsonData);

            string fullUrl = string.Empty;

            try
            {
                fullUrl = includebaseUrl ? WebServiceUrl + uri : uri;

                var response = await _httpClient.PostAsynchronous(fullUrl, httpContent, includebaseUrl);

                // Both 200 and 201 count as a successful save. Any other success code falls
                // through to the final default(TResult).
                if (response.IsSuccessStatusCode && (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created))
                {
                    string savedObjectJson = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<TResult>(savedObjectJson);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // With the base URL the user is sent to login and the method returns default.
                    // With an absolute URL the 401 body is deserialized and returned as TResult.
                    if (includebaseUrl)
                        GotoLoginPage();
                    else
                    {
                        string errorMessage = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TResult>(errorMessage);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // The body is read but not used, and a 400 always gives default(TResult).
                    string errorMessage = await response.Content.ReadAsStringAsync();
                    return default(TResult);
                }
                else if (response.StatusCode == HttpStatusCode.UpgradeRequired)
                {
                    await HandleUpgradRequiredResponse(response);
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // As with 401, only absolute-URL calls get the error body returned as TResult.
                    // Base-URL calls get default.
                    string errorMessage = await response.Content.ReadAsStringAsync();
                    if (!includebaseUrl)
                        return JsonConvert.DeserializeObject<TResult>(errorMessage);
                    else
                        return default(TResult);
                }
            }
            catch (IncompatibleVersionException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Network failures, deserialization errors and any other exception produce
                // default(TResult) here instead of propagating.
                return default(TResult);
            }

            return default(TResult);
        }

        /// <summary>
        /// Reads the 426 body, may show a one-minute warning toast, then throws
        /// IncompatibleVersionException. The callers rely on that throw to stop processing.
        /// </summary>
        private async Task HandleUpgradRequiredResponse(HttpResponseMessage response)
        {
            string upgradeDataResponse = await response.Content.ReadAsStringAsync();
            // The body is read as dynamic, so ServiceVersion, VelmetixDataBaseVersion and Reason
            // are resolved at run time. A missing member leads to a runtime-binder error instead
            // of a compile-time check.
            dynamic result = JsonConvert.DeserializeObject<dynamic>(upgradeDataResponse);
            if (result.Reason == ErrorReason.InCompatibleVelmetixVersion)
            {
                // The service version and the database version fill the first and second
                // placeholders of the resource message.
                var msg = string.Format(AppResources.IncompatibleVersionErrorMessage,result.ServiceVersion, result.VelmetixDataBaseVersion);
                ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Warning,
                    AppResources.IncompatibleVersionErrorMessageTitle, msg, TimeSpan.FromMinutes(1));
            }
            if (result.Reason == ErrorReason.InCompatibleAPIVersion)
            {
                // The string "1.0" fills the second placeholder, next to the service version
                // reported by the server.
                var msg = string.Format(AppResources.IncompatibleAPIVersionErrorMessage,result.ServiceVersion, "1.0");
                ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Warning,
                    AppResources.IncompatibleAPIVersionErrorMessageTitle, msg, TimeSpan.FromMinutes(1));
            }
            // This throw runs whatever Reason holds, even when neither toast was shown.
            throw new IncompatibleVersionException();
        }

        /// <summary>
        /// Closes all Rg popups, pops the navigation stack to its root, and then pushes a new
        /// LaunchPage. The await order makes each step wait for the previous one.
        /// </summary>
        private async void GotoLoginPage()
        {
            await PopupNavigation.PopAllAsync();
            await App.Navigator.PopToRootAsync();
            await App.Navigator.PushAsync(new LaunchPage());
        }
    }
}
