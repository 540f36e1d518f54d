/*
 * Wraps a REST API for an installer user, with login and session state kept in Session.Instance.
 * Most public calls first run HandleToken, which copies the bearer token onto the shared
 * _httpClient. They then build a relative URL and pass it to Execute, which prefixes
 * Enviroment.API, sends any payload as JSON and deserializes the reply. Login gets a token from
 * Enviroment.LOGIN_API and loads the user with that token before anything is stored, and only a
 * CoAdmin tenant is saved to Session. File uploads and downloads use a fresh HttpClient per call
 * with a 300-second timeout, and they read the token from Session themselves. Because the header
 * lives on shared state, HandleToken must run before Execute in each call.
 */
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Scope.MLog.Api
{
    public class MLogClient : IMLogClient
    {
        /// <summary>
        /// Used by Execute and GetToken; its default Authorization header is overwritten by each
        /// HandleToken call, so every request on it sends whichever token was set last.
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        /// Loads the attachment list, then stamps each item with the current session access token,
        /// or an empty string when there is none, so each Attachment carries a token alongside its
        /// metadata.
        /// </summary>
        public async Task<List<Attachment>> GetInstallerJobsAttachments(
            int jobId) {
            await HandleToken();

            string url = $"/installer/jobs/{jobId}/attachments/";

            List<Attachment> data = await Execute<List<Attachment>>(HttpMethod.Get, url);

            foreach (Attachment item in data)
            {
                // The token is read from Session once per item rather than once for the list; an
                // empty list skips the loop and is returned as it came.
                Token token = await Session.Instance.GetToken();
                item.AccessToken = token != null
                    ? token.AccessToken : string.Empty;
            }

            return data;
        }

        public async Task UpdateInstallerJobsAttachments(
            AttachmentPutModel attachmentPutModel) {
            await HandleToken();

            // The path segment here is singular "attachment", unlike the plural form in the other
            // attachment routes.
            string url =
                $"/installer/jobs/{attachmentPutModel.JobId}/attachment/{attachmentPutModel.AttachmentId}";

            await Execute<object>(HttpMethod.Put, url,
                attachmentPutModel);
        }

        public async Task UploadAttachment(int jobId, string fileName, System.IO.Stream stream, string mediaType, string key = null)
        {
            await HandleToken();

            // The key adds a query string only when it is non-empty; for example, job 7 with key
            // "abc" gives "/installer/jobs/7/attachments?key=abc", and a null or empty key gives
            // no query.
            var keyUrl = !string.IsNullOrEmpty(key) ? $"?key={key}" : "";
            string url = $"/installer/jobs/{jobId}/attachments{keyUrl}";
            // Goes through PostFile rather than Execute because the body is multipart, not JSON.
            await PostFile(stream, fileName, url, mediaType);
        }

        public async Task<System.IO.Stream> GetAttachmentStream(int jobId, int attachmentId)
        {
            await HandleToken();

            string url = $"/installer/jobs/{jobId}/attachments/{attachmentId}";

            return await DownloadFile(url);
        }

        public async Task DeleteAttachment(int jobId, int attachmentId)
        {
            await HandleToken();

            string url = $"/installer/jobs/{jobId}/attachments/{attachmentId}";

            await Execute<object>(HttpMethod.Delete, url);
        }

        /// <summary>
        /// Posts the stream as a single multipart part with a fixed boundary, using a new client
        /// with a 300-second timeout and a bearer header taken straight from Session. A non-success
        /// status throws HttpRequestException from EnsureSuccessStatusCode; the reply body is read
        /// and discarded.
        /// </summary>
        private async Task PostFile(System.IO.Stream fileStream, string fileName, string url, string mediaType)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(300) })
            {
                var uri = $"{Enviroment.API}/{url}";
                var token = await Session.Instance.GetToken();

                if (token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                }

                using (var formContent = new MultipartFormDataContent("---flMlgInstllr"))
                {
                    // Setting MediaType changes only the type, so the boundary parameter added by
                    // the constructor stays in the header.
                    formContent.Headers.ContentType.MediaType = "multipart/form-data";

                    var file = new StreamContent(fileStream);
                    file.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
                    // The form field is named with the literal "fileName", and the fileName
                    // argument becomes the part's file name in its Content-Disposition.
                    formContent.Add(file, "fileName", fileName);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

                    var response = await client.PostAsync(uri, formContent);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Sends a GET with its own client and bearer header, passing the cancellation token to
        /// SendAsync. It throws on a non-success status and otherwise hands the response content to
        /// the caller as a stream.
        /// </summary>
        private async Task<System.IO.Stream> DownloadFile(string url, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(300) })
            {
                var token = await Session.Instance.GetToken();

                if (token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                }

                var uri = $"{Enviroment.API}/{url}";
                var request = new HttpRequestMessage(HttpMethod.Get, uri);
                var response = await client.SendAsync(request, cancellationToken);

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
        }

        // Has to be duplicated to use intercepted sream and progress
        public async Task UploadAttachmentWithProgress(int jobId, string fileName, System.IO.Stream stream, string mediaType, IProgress<UploadBytesProgress> progressReporter, string key = null)
        {
            await HandleToken();

            var keyUrl = !string.IsNullOrEmpty(key) ? $"?key={key}" : "";
            string url = $"/installer/jobs/{jobId}/attachments{keyUrl}";
            await UploadFiles(stream, fileName, url, mediaType, progressReporter);
        }

        /// <summary>
        /// Works the same as PostFile except that the form is wrapped in ProgressableStreamContent.
        /// Each callback builds an UploadBytesProgress tagged with this fileName, so a reporter
        /// shared across uploads can tell them apart.
        /// </summary>
        private async Task UploadFiles(System.IO.Stream fileStream, string fileName, string url, string mediaType, IProgress<UploadBytesProgress> progressReporter)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(300) })
            {
                var uri = $"{Enviroment.API}/{url}";
                var token = await Session.Instance.GetToken();

                if (token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                }

                using (var formContent = new MultipartFormDataContent("---flMlgInstllr"))
                {
                    formContent.Headers.ContentType.MediaType = "multipart/form-data";

                    var file = new StreamContent(fileStream);
                    file.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
                    formContent.Add(file, "fileName", fileName);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

                    // Reports progress every 102400 bytes (4 * 1024 * 25). Sent and total are cast
                    // to int, so a file over 2 GB would overflow. A null progressReporter throws on
                    // the first report.
                    var progressableStreamContent = new ProgressableStreamContent(formContent, (4 * 1024) * 25, (sent, total) =>
                    {
                        UploadBytesProgress progress = new UploadBytesProgress(fileName, (int)sent, (int)total);
                        progressReporter.Report(progress);
                    });

                    var response = await client.PostAsync(uri, progressableStreamContent);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// The shared client gets no base address or timeout here, so Execute builds full URIs from
        /// Enviroment.API and the HttpClient default timeout applies.
        /// </summary>
        public MLogClient()
        {
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Makes no server call: it returns true whenever Session yields a non-null token, and
        /// false on null or on any exception thrown while getting one.
        /// </summary>
        public async Task<bool> IsAuthenticated()
        {
            try
            {
                var token = await Session.Instance.GetToken();
                if (token == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The fresh token is passed to GetSelf directly because it is not in Session yet. SetToken
        /// runs only after GetSelf succeeds, so a failed token request or a user who is not CoAdmin
        /// leaves Session unchanged.
        /// </summary>
        public async Task Login(string username, string password)
        {
            var token = await GetToken(username, password);
            var user = await GetSelf(token);
            await Session.Instance.SetToken(token, user);
        }

        public void Logout()
        {
            Session.Instance.ClearToken();
        }

        /// <summary>
        /// Reloads the user with the stored token; if the tenant type is no longer CoAdmin, GetSelf
        /// throws before Session is updated.
        /// </summary>
        public async Task RefreshSelf()
        {
            var user = await GetSelf();
            await Session.Instance.RefreshSelf(user);
        }

        /// <summary>
        /// Builds a password-grant form body by hand, escaping both values with
        /// Uri.EscapeDataString; for example, a password "a&amp;b" is sent as "a%26b" and cannot
        /// split the form. The body is read before the status check, and any non-success throws
        /// GetTokenException with a fixed message that leaves the body out.
        /// </summary>
        private async Task<Token> GetToken(string username, string password)
        {
            var formContent = new StringContent("grant_type=password&response_type=token&username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password));
            formContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            var response = await _httpClient.PostAsync(Enviroment.LOGIN_API, formContent);

            var responseString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new GetTokenException("Error getting token");
            }

            return JsonConvert.DeserializeObject<Token>(responseString);
        }

        /// <summary>
        /// With a token argument, HandleToken uses it instead of Session's token; without one, the
        /// stored token is used. Only TenantType.CoAdmin passes the role check.
        /// </summary>
        private async Task<User> GetSelf(Token token = null)
        {
            await HandleToken(token);

            var url = "user/self";
            var user = await Execute<User>(HttpMethod.Get, url);

            if (user.TenantType != TenantType.CoAdmin)
            {
                throw new InstallerRoleMissingExcpetion();
            }

            return user;
        }

        /// <summary>
        /// Central request path: it prefixes Enviroment.API and sends on _httpClient, so the
        /// Authorization header must already be set. A string payload is sent as is unless
        /// serializePayloadString is true, in which case it is JSON-encoded into a quoted string;
        /// other objects are always serialized.
        /// </summary>
        private async Task<T> Execute<T>(HttpMethod method, string url, object payload = null, CancellationToken cancellationToken = default(CancellationToken), bool serializePayloadString = false)
        {
            var uri = $"{Enviroment.API}/{url}";

            try
            {
                var request = new HttpRequestMessage(method, uri);

                if (payload != null)
                {
                    request.Content = new StringContent(payload is string && !serializePayloadString ? payload.ToString() : JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                }
                
                var response = await _httpClient.SendAsync(request, cancellationToken);
                var responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // The message names the url and status code, and the raw reply body goes into
                    // Reason for callers to inspect.
                    throw new UnsuccessfulResponseException($"Error calling {url}, error code: {response.StatusCode}", responseString);
                }

                // When T is int, the body is read as a ValueResponse wrapper and its count field
                // is returned, rather than parsing a bare number.
                if (typeof(T) == typeof(int))
                {
                    return (T)(object)JsonConvert.DeserializeObject<ValueResponse<object>>(responseString).count;
                }

                return JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the given token, or the one from Session when none is given; if neither exists,
        /// the previous Authorization header is left in place, not cleared.
        /// </summary>
        private async Task HandleToken(Token token = null)
        {
            if (token == null)
            {
                token = await Session.Instance.GetToken();
            }

            if (token != null)
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            }
        }

        public async Task<IList<DispatchUnit>> GetDispatchUnits()
        {
            await HandleToken();

            var url = "installer/units/dispatch";
            return await Execute<IList<DispatchUnit>>(HttpMethod.Get, url);
        }

        /// <summary>
        /// With the default top of 20, skip 40 gives pageIndex (40 + 19) / 20 = 2, and skip 0 gives
        /// 19 / 20 = 0; a top of 0 throws DivideByZeroException in this division.
        /// </summary>
        public async Task<List<Job>> GetInstallerJobs(JobStatus[] statuses = null, DateTime? scheduledFrom = null, DateTime? scheduledTo = null, int skip = 0, int top = 20, string search = "")
        {
            await HandleToken();

            string filter = GetJobsFilter(statuses, scheduledFrom, scheduledTo);

            // The item count to skip is sent as the index of the page that starts there. The search
            // text is escaped, so its characters reach the server as typed.
            string url = $"installer/jobs?pageIndex={(skip + top - 1) / top}&$pageSize={top}{filter}";
            url = !string.IsNullOrEmpty(search) ? url + $"&search={Uri.EscapeDataString(search)}" : url;

            return await Execute<List<Job>>(HttpMethod.Get, url);
        }

        /// <summary>
        /// Uses the same paging and filter as GetInstallerJobs against the detailed route, with a
        /// larger default page and no search text.
        /// </summary>
        public async Task<List<Job>> GetInstallerJobsDetailed(JobStatus[] statuses = null, DateTime? scheduledFrom = null, DateTime? scheduledTo = null, int skip = 0, int top = 500)
        {
            await HandleToken();

            var filter = GetJobsFilter(statuses, scheduledFrom, scheduledTo);

            // For example, skip 0 with top 500 gives pageIndex 499 / 500 = 0, and skip 500 gives
            // 999 / 500 = 1; the size parameter is sent literally as "$pageSize".
            var url = $"installer/jobs/detailed?pageIndex={(skip + top - 1) / top}&$pageSize={top}{filter}";

            return await Execute<List<Job>>(HttpMethod.Get, url);
        }

        public async Task<Job> GetInstallerJobById(int jobId)
        {
            await HandleToken();

            var url = $"installer/jobs/{jobId}";

            return await Execute<Job>(HttpMethod.Get, url);
        }

        public async Task UpdateInstallerJobNotes(int jobId, string notes)
        {
            await HandleToken();

            string url = $"installer/jobs/{jobId}/notes";
            // serializePayloadString makes the notes go as a JSON string literal; for example,
            // notes Fixed are sent as "Fixed" with quotes, rather than the raw text Execute would
            // otherwise send.
            await Execute<object>(HttpMethod.Put, url, notes, serializePayloadString: true);
        }

        /// <summary>
        /// A PUT with no body; the reply JSON comes back as an untyped object, which Newtonsoft
        /// gives as a JToken for objects and arrays.
        /// </summary>
        public async Task<object> ValidateDevice(int jobId, string unitNo)
        {
            await HandleToken();

            string url = $"installer/jobs/{jobId}/unit/{unitNo}/dispatch/validate";
            return await Execute<object>(HttpMethod.Put, url);
        }

        public async Task<object> CompleteJob(int jobId, JobCompletionPutModel jobCompletionPutModel)
        {
            await HandleToken();

            string url = $"installer/jobs/{jobId}/complete";
            // Execute serializes the completion model to JSON as the PUT body; RecompleteJob below
            // does the same against the recomplete route.
            return await Execute<object>(HttpMethod.Put, url, jobCompletionPutModel);
        }
        
        public async Task<object> RecompleteJob(int jobId, JobCompletionPutModel jobCompletionPutModel)
        {
            await HandleToken();

            string url = $"installer/jobs/{jobId}/recomplete";
            return await Execute<object>(HttpMethod.Put, url, jobCompletionPutModel);
        }

        public async Task<Unit> GetCurrentVehicleUnitByJobById(int jobId)
        {
            await HandleToken();

            var url = $"installer/jobs/{jobId}/vehicle/unit";

            return await Execute<Unit>(HttpMethod.Get, url);
        }

        /// <summary>
        /// Every part starts with "&amp;" so it can be appended after pageSize. Dates are converted
        /// to UTC and written with the round-trip "o" format, and ToUniversalTime treats an
        /// Unspecified-kind date as local. Each status becomes its own parameter holding the enum's
        /// integer value, so statuses with values 1 and 3 give "&amp;status=1&amp;status=3"; a null
        /// or empty array adds nothing.
        /// </summary>
        private string GetJobsFilter(JobStatus[] statuses = null, DateTime? scheduledFrom = null, DateTime? scheduledTo = null)
        {
            string filter = scheduledFrom.HasValue ? $"&scheduledDateFrom={scheduledFrom.Value.ToUniversalTime():o}" : "";
            filter = scheduledTo.HasValue ? $"{filter}&scheduledDateTo={scheduledTo.Value.ToUniversalTime():o}" : filter;

            if (statuses != null)
            {
                foreach (var status in statuses)
                {
                    filter = $"{filter}&status={(int)status}";
                }
            }

            return filter;
        }

        public async Task<MProfilerUnitConnection> GetMProfilerUnitConnection(int jobId, string unitId)
        {
            await HandleToken();

            var url = $"/installer/jobs/{jobId}/mprofiler/unitconnections/{unitId}";

            return await Execute<MProfilerUnitConnection>(HttpMethod.Get, url);
        }

        /// <summary>
        /// eventCount is a path segment, so the default gives ".../incomingdata/{unitId}/1".
        /// </summary>
        public async Task<List<MProfilerIncomingData>> GetMProfilerIncomingData(int jobId, string unitId, int eventCount = 1)
        {
            await HandleToken();

            var url = $"/installer/jobs/{jobId}/mprofiler/incomingdata/{unitId}/{eventCount}";

            return await Execute<List<MProfilerIncomingData>>(HttpMethod.Get, url);
        }
    }
}
