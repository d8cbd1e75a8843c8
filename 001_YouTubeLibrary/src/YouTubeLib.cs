using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Extensions.MediaRss;
using Google.GData.YouTube;
using Google.YouTube;

namespace YouTubeLibrary
{
    /// <summary>
    ///     Library that handles authentication, uploading, and fetching of YouTube data
    /// </summary>
    public class YouTubeLib
    {
        #region Constants

        private const string _videoIdPlaceholder = "{ID}";
        private const string _videoUrlPlaceholder = "{URL}";
        private const string _standardVideoUrl = "http://www.youtube.com/watch?v={ID}";
        private const string _embedVideoUrl = "http://www.youtube.com/embed/{ID}";
        private const string _embedCode = "<iframe title=\"YouTube video player\" class=\"youtube-player\" type=\"text/html\" width=\"640\" height=\"385\" src=\"{URL}\" frameborder=\"0\" allowFullScreen></iframe>";
        private const string _hdTag = "hd=1";
        private const string _hdEmbedTag = "vq=hd1080";
        private const string _autoplayTag = "autoplay=1";
        private const string _loopTag = "loop=1";
        private const string _playlistTag = "&playlist={ID}";
        private const string _uploadUrl = "http://uploads.gdata.youtube.com/feeds/api/users/default/uploads";
        private const string _videoIdStart = "video:";
        private const int _uploadID = 0;

        #endregion

        #region Private Fields

        private YouTubeService _service;
        private YouTubeEntry _uploadResult;
        private string _youTubeDevKey;
        private string _applicationName;
        private OAuth2Parameters _oAuthParameters;

        /// <summary>
        /// YouTube Known Lang Codes for Category Endpoints.
        /// </summary>
        private static readonly string[] _allowedLangCodes = new[] { "zh-TW", "cs-CZ", "nl-NL", "en-GB", "en-US", "fr-FR", "de-DE", "it-IT", "ja-JP", "ko-KR", "pl-PL", "pt-BR", "ru-RU", "es-ES", "es-MX", "sv-SE" };

        #endregion

        #region Events

        /// <summary>
        /// Called when the upload progress changes.
        /// </summary>
        /// <param name="progressPrecent">Current percent complete.</param>
        public delegate void UploadProgressEvent(double progressPrecent);

        /// <summary>
        /// Called when upload completes, is canceled, or has an error.
        /// </summary>
        /// <param name="lib">YouTubeLib object</param>
        /// <param name="error">If first is null, will either be null or an exception that resulted in an error</param>
        /// <param name="wasCancelled">True if upload was canceled</param>
        public delegate void UploadCompleteEvent(YouTubeLib lib, Exception error, bool wasCancelled);

        /// <summary>
        /// Updates user of upload progress.
        /// </summary>
        public UploadProgressEvent UploadProgressHandler { get; set; }

        /// <summary>
        /// Notifies the caller that the YouTube video upload has completed
        /// </summary>
        public UploadCompleteEvent UploadCompletedHandler { get; set; }

        #endregion

        #region Public Fields

        /// <summary>
        /// Shows whether the methods can be called, if this is false methods shouldn't be called
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                // Both tokens must be present. ClearAuthentication empties them, which turns this
                // false.
                return !String.IsNullOrEmpty(AccessToken) && !String.IsNullOrEmpty(RefreshToken);
            }
        }

        /// <summary>
        /// The current OAuth Access Token
        /// </summary>
        public string AccessToken
        {
            get
            {
                return _oAuthParameters.AccessToken;
            }
        }

        /// <summary>
        /// The current OAuth Refresh Token
        /// </summary>
        public string RefreshToken
        {
            get
            {
                return _oAuthParameters.RefreshToken;
            }
        }

        /// <summary>
        /// The current OAuth Access Token Expiry
        /// </summary>
        public DateTime TokenExpiry
        {
            get
            {
                return _oAuthParameters.TokenExpiry;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of YouTubeLib
        /// </summary>
        /// <param name="applicationName">Application Name</param>
        /// <param name="youTubeDevKey">YouTube API Key</param>
        /// <param name="oAuthClientId">Google API OAuth Client ID</param>
        /// <param name="oAuthClientSecret">Google API Client Secret (from same credentials as ClientId)</param>
        public YouTubeLib(string applicationName, string youTubeDevKey, string oAuthClientId, string oAuthClientSecret)
        {
            _applicationName = applicationName;
            _youTubeDevKey = youTubeDevKey;

            string[] scopes = new[] { "https://gdata.youtube.com" };
            _oAuthParameters = new OAuth2Parameters
            {
                ClientId = oAuthClientId,
                ClientSecret = oAuthClientSecret,
                Scope = String.Join(" ", scopes),
            };
        }

        #endregion

        #region Public Functions

        private XDocument GetUserDetails()
        {
            using (Stream feedStream = _service.Query(new Uri("https://gdata.youtube.com/feeds/api/users/default?v=2.1")))
            using (XmlReader feedReader = XmlReader.Create(feedStream))
            {
                return XDocument.Load(feedReader);
            }
        }

        /// <summary>
        /// Gets the Username the YouTube Account is using to post videos
        /// </summary>
        /// <returns>Username, or email if the account doesn't have one.</returns>
        public string GetUserName()
        {
            string username = String.Empty;

            try
            {
                XDocument doc = GetUserDetails();

                XNamespace xnYoutube = "http://gdata.youtube.com/schemas/2007";
                // The display name comes from yt:username. When that is absent or empty, the Atom
                // author email is used instead.
                username = doc.Descendants(xnYoutube + "username").Select(xUsername => xUsername.Attribute("display").Value).FirstOrDefault();

                if (String.IsNullOrEmpty(username))
                {
                    XNamespace xnAtom = "http://www.w3.org/2005/Atom";
                    // Any failure, including a missing element or a failed query, leaves the
                    // result empty or null and is not reported.
                    username = doc.Descendants(xnAtom + "author").Select(xAuthor => xAuthor.Element(xnAtom + "email").Value).FirstOrDefault();
                }
            }
            catch (Exception)
            {
                // We don't care if this doesn't succeed.
            }

            return username;
        }

        /// <summary>
        /// Determines if the account is unable to upload.  Mostly for when chanell account setup isn't complete.
        /// </summary>
        /// <returns>True if unnable to upload due to incomplete account</returns>
        public bool IsUnlinkedAccount()
        {
            try
            {
                XDocument doc = GetUserDetails();

                XNamespace xnYoutube = "http://gdata.youtube.com/schemas/2007";
                // Returns false only when the user feed loads and has no yt:incomplete element. A
                // failed query counts as unlinked.
                if (doc.Descendants(xnYoutube + "incomplete").Count() < 1)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // We don't care if this doesn't succeed.
            }

            return true;
        }

        #region OAuth Authentication

        /// <summary>
        ///     Gets the full URL to send our users to in order to authenticate them
        /// </summary>
        /// <returns>URL to Authenticate YouTube OAuth</returns>
        public string GetOAuthUrl(string callbackUrl)
        {
            // The same redirect URI must still be set in _oAuthParameters when AuthenticateUser
            // exchanges the callback code.
            _oAuthParameters.RedirectUri = callbackUrl; //this has to be an exact match of one of what you have provided as an acceptable redirect in the api console
            return OAuthUtil.CreateOAuth2AuthorizationUrl(_oAuthParameters);
        }

        /// <summary>
        /// Attempts to authenticate the user via OAuth 2
        /// </summary>
        /// <param name="authCallbackQueryString"></param>
        /// <returns>True if the authentication was sucessful, false if it was not</returns>
        public bool AuthenticateUser(string authCallbackQueryString)
        {
            // Exchanges the callback code, filling the access and refresh tokens in
            // _oAuthParameters. FinishAuthenticateUser then checks both of them.
            OAuthUtil.GetAccessToken(authCallbackQueryString, _oAuthParameters);

            return this.FinishAuthenticateUser();
        }

        /// <summary>
        /// Attempts to authenticate the user via OAuth 2
        /// Takes cached use data - don't use this version if you store your user data in some other way.
        /// </summary>
        /// <param name="accessToken">Saved OAuth2 Access Token (if token is expired, this should be string.Empty)</param>
        /// <param name="refreshToken">Saved OAuth2 Refresh Token (should never be string.Empty)</param>
        /// <param name="tokenExpiry">Saved OAuth2 Expiry Date for the Access Token</param>
        /// <returns>True if the authentication was sucessful, false if it was not</returns>
        public bool AuthenticateUser(string accessToken, string refreshToken, DateTime tokenExpiry)
        {
            if (String.IsNullOrEmpty(refreshToken))
            {
                return false;
            }

            _oAuthParameters.RefreshToken = refreshToken;

            // An expired token, which may be given as string.Empty, is refreshed with the saved
            // refresh token.
            if (DateTime.Now > tokenExpiry)
            {
                OAuthUtil.RefreshAccessToken(_oAuthParameters);
            }
            else
            {
                _oAuthParameters.AccessToken = accessToken;
            }

            return this.FinishAuthenticateUser();
        }

        /// <summary>
        /// Common func shared by both AuthenticateUser funcs
        /// </summary>
        /// <returns>True if authenticated</returns>
        private bool FinishAuthenticateUser()
        {
            if (IsAuthenticated)
            {
                // The service is only built once both tokens are present. Every upload and
                // user-details call needs _service, so they fail before authentication.
                GOAuth2RequestFactory requestFactory = new GOAuth2RequestFactory(ServiceNames.YouTube, _applicationName, this._oAuthParameters);
                // A long timeout, because the same factory carries the whole file upload in a
                // single request.
                requestFactory.Timeout = 24 * 60 * 60 * 1000; // 24 hours

                _service = new YouTubeService(_applicationName, _youTubeDevKey);
                _service.RequestFactory = requestFactory;
                // Handlers are attached to each new service. ClearAuthentication drops the old
                // service, so no old handlers fire for it.
                _service.AsyncOperationProgress += UploadProgress;
                _service.AsyncOperationCompleted += UploadCompleted;
                _service.ProtocolMajor = 2;
                _service.ProtocolMinor = 1;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears cached authentication data. Use when user logs out from YouTube.
        /// </summary>
        public void ClearAuthentication()
        {
            this._oAuthParameters.AccessToken = string.Empty;
            this._oAuthParameters.RefreshToken = string.Empty;
            // Without a service, UploadVideo throws and CancelUpload does nothing until the user
            // authenticates again.
            _service = null;
        }

        #endregion

        /// <summary>
        ///     Uploads a file to YouTube
        /// </summary>
        /// <param name="filePath">Full path to the video file</param>
        /// <param name="title">Display title for the video</param>
        /// <param name="category">Display category for the video</param>
        /// <param name="privacyLevel">Privacy Level of the video</param>
        /// <param name="contentType">Content type of the video (i.e. video/mp4 or video/quicktime)</param>
        public void UploadVideo(string filePath, string title, string category, Privacy privacyLevel, string contentType)
        {
            if (!IsAuthenticated || _service == null)
            {
                throw new AuthenticationFailedException();
            }

            // Any failure while building the entry or starting the upload comes out as a bare
            // UploadFailedException, and the inner exception is not kept. Errors during the
            // transfer itself arrive later through UploadCompletedHandler instead.
            try
            {
                Video newVideo = new Video();
                newVideo.Title = title;
                newVideo.Tags.Add(new MediaCategory(category, "http://gdata.youtube.com/schemas/2007/categories.cat"));
                newVideo.Tags.Add(new MediaCategory("GalvavoWindows", "http://gdata.youtube.com/schemas/2007/developertags.cat"));

                switch (privacyLevel)
                {
                    case Privacy.Private:
                        newVideo.YouTubeEntry.Private = true;
                        break;
                    case Privacy.Public:
                        newVideo.YouTubeEntry.Private = false;
                        break;
                    // Unlisted is sent as a public entry plus a yt:accessControl element that
                    // denies the 'list' action. Setting Private to true here would make the video
                    // private instead.
                    case Privacy.Unlisted:
                        // Per YouTube API, must set this to false to set it unlisted.
                        newVideo.YouTubeEntry.Private = false;

                        XmlDocument doc = new XmlDocument();
                        XmlDocumentFragment frag = doc.CreateDocumentFragment();
                        frag.InnerXml = "<yt:accessControl xmlns:yt='http://gdata.youtube.com/schemas/2007' action='list' permission='denied'/>";
                        newVideo.YouTubeEntry.ExtensionElements.Add(new XmlExtension(frag));
                        break;
                }

                newVideo.YouTubeEntry.MediaSource = new MediaFileSource(filePath, contentType);
                // Returns once the upload is started. The result reaches _uploadResult only in
                // UploadCompleted, so GetVideoId and the URL methods must wait for that callback.
                // _uploadID is the same for every call, so CancelUpload cannot tell two concurrent
                // uploads apart.
                _service.InsertAsync(new Uri(_uploadUrl), newVideo.AtomEntry, _uploadID);
            }
            catch (Exception)
            {
                throw new UploadFailedException();
            }
        }

        /// <summary>
        /// Cancel an in-progress YouTube upload.  Results in UploadCompleteEvent being called.
        /// </summary>
        public void CancelUpload()
        {
            if (!IsAuthenticated || _service == null)
            {
                return;
            }

            // This ends in UploadCompleted with Cancelled set, which is reported through
            // UploadCompletedHandler.
            _service.CancelAsync(_uploadID);
        }

        /// <summary>
        ///     Gets the url of the just-uploaded video including all the flags for playback in IE
        /// </summary>
        /// <param name="hdTag">HD tag, 720p</param>
        /// <param name="autoplayTag">If true, video will automatically player when the player opens.</param>
        /// <param name="loopTag">If true, the video will loop.</param>
        /// <param name="fullWindow">True if the embed code should open the video in the entire browser window, false if a standard youtube url</param>
        /// <returns>The url of the video, including playback flags for IE playback.</returns>
        /// <exception cref="GetUrlFailedException"></exception>
        public string GetUploadUrl(bool hdTag, bool autoplayTag, bool loopTag, bool fullWindow)
        {
            try
            {
                if (fullWindow)
                {
                    return this.GetEmbedUrl(hdTag, autoplayTag, loopTag);
                }
                else
                {
                    return this.GetStandardUrl(hdTag);
                }
            }
            catch (GetVideoIdFailedException)
            {
                throw new GetUrlFailedException();
            }
        }

        /// <summary>
        ///     Gets the embed code for the just-uploaded video including all the flags for playback in IE
        /// </summary>
        /// <param name="hdTag">HD tag</param>
        /// <param name="autoplayTag">Autoplay tag.</param>
        /// <param name="loopTag">Loop tag.</param>
        /// <returns>The embed code for YouTube videos</returns>
        /// <exception cref="GetEmbedCodeFailedException"></exception>
        public string GetEmbedCode(bool hdTag, bool autoplayTag, bool loopTag)
        {
            try
            {
                string videoUrl = this.GetEmbedUrl(hdTag, autoplayTag, loopTag);
                // The embed URL goes in as the iframe src. The player size is fixed at 640 by 385
                // in the template.
                return _embedCode.Replace(_videoUrlPlaceholder, videoUrl);
            }
            catch (GetVideoIdFailedException)
            {
                throw new GetEmbedCodeFailedException();
            }
        }

        /// <summary>
        /// Assembles a regular YouTube video url, not optimized for embedding.
        /// </summary>
        /// <param name="hdTag">If true, video will start playing in HD.</param>
        /// <returns></returns>
        private string GetStandardUrl(bool hdTag)
        {
            string videoId = GetVideoId();
            string videoUrl = _standardVideoUrl;

            if (hdTag)
            {
                // _standardVideoUrl already contains "?v=", so further parameters are joined with
                // '&'.
                videoUrl = videoUrl + "&" + _hdTag;
            }

            videoUrl = videoUrl.Replace(_videoIdPlaceholder, videoId);

            return videoUrl;
        }

        /// <summary>
        ///     Gets the full URL for IE including all the flags for playback.
        /// </summary>
        /// <param name="hdTag">HD tag, 720p</param>
        /// <param name="autoplayTag">If true, video will automatically player when the player opens.</param>
        /// <param name="loopTag">If true, the video will loop.</param>
        /// <returns>The full URL for IE including all the flags for playback.</returns>
        /// <exception cref="GetVideoIdFailedException"></exception>
        public string GetEmbedUrl(bool hdTag, bool autoplayTag, bool loopTag)
        {
            string videoId = GetVideoId();
            string videoUrl = _embedVideoUrl;

            // Tracks whether '?' has been used yet. For example, hd and autoplay give
            // ".../embed/ID?vq=hd1080&autoplay=1".
            bool isFirstParam = true;

            if (hdTag)
            {
                isFirstParam = false;
                videoUrl = videoUrl + "?" + _hdEmbedTag;
            }

            if (autoplayTag)
            {
                videoUrl = videoUrl + (isFirstParam ? "?" : "&");
                isFirstParam = false;
                videoUrl = videoUrl + _autoplayTag;
            }

            // Looping also appends the playlist parameter, with {ID} replaced below, so the player
            // has a playlist to repeat. _playlistTag already starts with '&', so this is the only
            // place that adds two parameters.
            if (loopTag)
            {
                videoUrl = videoUrl + (isFirstParam ? "?" : "&");
                videoUrl = videoUrl + _loopTag + _playlistTag;
            }

            // {ID} is replaced last so that placeholders in the appended tags get the same id too.
            videoUrl = videoUrl.Replace(_videoIdPlaceholder, videoId);

            return videoUrl;
        }

        /// <summary>
        ///     Gets the YouTube ID of the last-uploaded video via YouTubeLibrary.
        /// </summary>
        /// <returns>YouTube ID of the last-uploaded video via YouTubeLibrary.</returns>
        /// <exception cref="GetVideoIdFailedException"></exception>
        public string GetVideoId()
        {
            string videoId = String.Empty;

            if (_uploadResult != null)
            {
                string fullId = _uploadResult.Id.Uri.Content;
                // The entry id is a URI-style string with the video id at its end, after "video:".
                // For an id ending in "video:abc123", the result is "abc123".
                int indexOfVideoId = fullId.IndexOf(_videoIdStart);
                if (indexOfVideoId > -1)
                {
                    videoId = fullId.Substring(indexOfVideoId + _videoIdStart.Length);
                }
                else
                {
                    throw new GetVideoIdFailedException();
                }
            }
            else
            {
                throw new GetVideoIdFailedException();
            }

            return videoId;
        }

        /// <summary>
        ///     Gets a list of all YouTube categories.
        /// </summary>
        /// <returns>List of all YouTube categories.</returns>
        /// <exception cref="GetCategoriesFailedException"></exception>
        public static List<KeyValuePair<string, string>> GetCategories()
        {
            List<KeyValuePair<string, string>> categories = new List<KeyValuePair<string, string>>();

            try
            {
                // First, check if lang code is locale specific and, if so, if it's in the list of languages YouTube offers
                CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
                // The UI culture becomes a specific culture, so a neutral "fr" is checked as a
                // regional name like "fr-FR". Cultures not in _allowedLangCodes fall back to the
                // unlocalised feed.
                string desiredCulture = CultureInfo.CreateSpecificCulture(ci.Name).Name;
                bool inLangList = false;
                foreach (string allowedCulture in _allowedLangCodes)
                {
                    if (allowedCulture == desiredCulture)
                    {
                        inLangList = true;
                    }
                }

                string url = "http://gdata.youtube.com/schemas/2007/categories.cat";
                if (inLangList)
                {
                    url += string.Format("?hl={0}", desiredCulture);
                }

                AtomCategoryCollection categoryCollection = YouTubeQuery.GetCategories(new Uri(url), new YouTubeCategoryCollection());
                foreach (YouTubeCategory cat in categoryCollection)
                {
                    // Only categories that can be assigned to an upload are returned. The label is
                    // the key shown to users, and the term is the value to pass as UploadVideo's
                    // category.
                    if (cat.Assignable)
                    {
                        categories.Add(new KeyValuePair<string, string>(cat.Label, cat.Term));
                    }
                }
            }
            catch (Exception)
            {
                throw new GetCategoriesFailedException();
            }

            return categories;
        }

        #endregion

        #region Private Functions

        /// <summary>
        ///     Action to be used by the Upload Completed Event
        /// </summary>
        /// <param name="sender">Sending Service</param>
        /// <param name="e">Args for the event</param>
        private void UploadCompleted(object sender, AsyncOperationCompletedEventArgs e)
        {
            // This is stored before the caller is notified so the handler can call GetVideoId
            // straight away. On error or cancel the entry may be empty, and GetVideoId then
            // throws.
            _uploadResult = (YouTubeEntry)e.Entry;

            if (this.UploadCompletedHandler != null)
            {
                this.UploadCompletedHandler(this, e.Error, e.Cancelled);
            }
        }

        /// <summary>
        ///     Action to be used by the Upload Progress event.
        /// </summary>
        /// <param name="sender">Sending Service</param>
        /// <param name="e">Args for the event</param>
        private void UploadProgress(object sender, AsyncOperationProgressEventArgs e)
        {
            if (this.UploadProgressHandler != null)
            {
                // The service reports 0 to 100 but callers get a fraction, for example 45 becomes
                // 0.45.
                double progress = e.ProgressPercentage / 100.0;
                this.UploadProgressHandler(progress);
            }
        }

        #endregion
    }
}
