/*
 * Provides the editor side of the error-logging setup: a start window, an automatic first-run
 * prompt and a shared package version check. ProjectLoadHandler opens BQStartWindow on editor load
 * when the scene has no PelnoVo component with an API key. The window rebuilds its view on every
 * repaint: it looks up the component, reads the setup secret from EditorPrefs, asks the server
 * once for the project's registration status and then picks the setup view or the already-set-up
 * view. Setup posts an init request and stores the returned API key on the component and the
 * secret in EditorPrefs. BQPackageVersionChecker is a singleton whose cached results both the
 * window and the inspector read.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WELLEZA.Runtime.Shared;
using WELLEZA.Runtime.Shared.Data;
using WELLEZA.Runtime.Shared.Data.GetData;
using WELLEZA.Runtime.Shared.Data.PostData;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace WELLEZA.Editor
{
    public class BQPackageVersionChecker
    {
        // Cache version check results to avoid repeated requests
        public string installedVersion;
        /// <summary>
        /// installedVersion is set once the package is found in the project's list, and
        /// latestVersion once the registry answers; while either is null the window shows
        /// "Checking...".
        /// </summary>
        public string latestVersion;

        public static string packageName = "gg.pelnovo.clientlib";
        public static string registryUrl = "https://gitlab.com/api/v4/projects/10000000/packages/npm";

        private static BQPackageVersionChecker _instance;

        /// <summary>
        /// Lazily created singleton. The first access also starts the installed-version check, and
        /// because CheckInstalledVersion is async void the getter returns before that check has
        /// finished.
        /// </summary>
        public static BQPackageVersionChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BQPackageVersionChecker();
                    _instance.CheckInstalledVersion(); // This should always happen when the plugin loads
                }
                return _instance;
            }
        }

        // Cache version check results to avoid repeated requests
        public bool isUpdateAvailable = false;
        /// <summary>
        /// checkCompleted becomes true only after a successful registry comparison. checkInProgress
        /// covers the whole run, from listing packages to the registry reply. ShouldCheck reads
        /// both flags to throttle repeat checks.
        /// </summary>
        public bool checkCompleted = false;
        public bool checkInProgress = false;
        
        /// <summary>
        /// Starts far in the past so the time test in ShouldCheck would pass. CheckInstalledVersion
        /// overwrites it at the start of every attempt.
        /// </summary>
        private DateTime lastCheckTime = new DateTime(2000, 01, 01);

        private BQPackageVersionChecker()
        {
        }

        /// <summary>
        /// Allows a new check when none is running and either the last attempt did not complete and
        /// began more than 5 minutes ago, or it completed more than 24 hours ago. For example, an
        /// attempt started at 10:00 that did not complete is retried by the first repaint after
        /// 10:05, while a successful one is not repeated until a day later.
        /// </summary>
        public bool ShouldCheck()
        {
            if (!checkInProgress && !checkCompleted && (DateTime.Now - lastCheckTime).TotalMinutes > 5)
            {
                return true;
            }
            else if (!checkInProgress && checkCompleted && (DateTime.Now - lastCheckTime).TotalHours > 24)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only ever turns debug settings on. The product-name test ignores case because the name
        /// is lowered first.
        /// </summary>
        private void _checkIfDevRegistry()
        {
            if (registryUrl.Contains(PelnoVo.PACKAGE_REG_PROJECTID_DEV) || Application.productName.ToLower().Contains("gameerrorlogging"))
            {
                PelnoVo.ShowDebugSettings = true;
            }
        }

        /// <summary>
        /// Asks the Package Manager for the project's package list, polling the request every 100
        /// ms. When this package is in the list, it records the version and registry and then
        /// awaits the registry query. If the list fails or the package is absent, checkCompleted
        /// stays false, so ShouldCheck allows a retry five minutes after lastCheckTime.
        /// </summary>
        public async void CheckInstalledVersion()
        {
            // Stamped before any await so that ShouldCheck measures the throttle from the start of
            // this attempt.
            lastCheckTime = DateTime.Now;
            checkInProgress = true;
            ListRequest request = Client.List();
            while (!request.IsCompleted) await Task.Delay(100);

            if (request.Status == StatusCode.Success)
            {
                foreach (var package in request.Result)
                {
                    if (package.name == packageName)
                    {
                        installedVersion = package.version;
                        // Uses the registry the package was actually installed from, so the dev
                        // check and the version query use that source. A package from a folder,
                        // tarball or git has no registry and keeps the one used so far.
                        registryUrl = package.registry?.url ?? registryUrl;
                        PelnoVo.EditorDebugLog("Registry: " + registryUrl + " Installed version: " + installedVersion);
                        _checkIfDevRegistry();
                        await CheckLatestVersionFromRegistry();
                    }
                }
            }
            else
            {
                PelnoVo.EditorDebugLog("Failed to get package list");
            }

            // Cleared only after the awaited registry query has ended, so callers cannot start a
            // second run while the first is still waiting on the network.
            checkInProgress = false;
        }

        /// <summary>
        /// Fetches the npm package document for packageName from registryUrl and compares its
        /// latest tag with the installed version. On an HTTP failure checkCompleted is set to
        /// false, which lets ShouldCheck retry after five minutes. The finally block disposes the
        /// client on every path.
        /// </summary>
        private async Task CheckLatestVersionFromRegistry()
        {
            HttpClient client = new HttpClient();
            string requestUrl = registryUrl + "/" + packageName;
            try
            {
                PelnoVo.EditorDebugLog("Checking registry: " + requestUrl);
                // Fetch package info from the registry
                string response = await client.GetStringAsync(requestUrl);

                // Parse the response to get the latest version
                latestVersion = ExtractLatestVersion(response);
                PelnoVo.EditorDebugLog("Latest version: " + latestVersion);

                // Compare the versions
                if (IsNewerVersion(installedVersion, latestVersion))
                {
                    isUpdateAvailable = true;
                }

                // Reached only when the fetch, the parse and the comparison have all succeeded.
                checkCompleted = true;
            }
            catch (HttpRequestException e)
            {
                PelnoVo.EditorDebugLog("Error fetching latest version: " + e.Message);
                checkCompleted = false;
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Reads the text between the first "latest":" and the next double quote. For the example,
        /// startIndex lands on the 1 and endIndex on the closing quote, which gives "1.0.1". The
        /// match is literal, so it needs the compact form with no whitespace around the colon.
        /// </summary>
        private string ExtractLatestVersion(string jsonResponse)
        {
            // Example: {"dist-tags":{"latest":"1.0.1"}}
            string versionKey = "\"latest\":\"";
            int startIndex = jsonResponse.IndexOf(versionKey) + versionKey.Length;
            int endIndex = jsonResponse.IndexOf("\"", startIndex);
            return jsonResponse.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Returns true when latest is numerically greater, or when the numbers are equal and only
        /// the installed version carries a pre-release tag. For example, installed
        /// "1.1.0-preview.1" and latest "1.1.0" both reduce to 1.1.0, so the second clause returns
        /// true. Installed "1.1.0" against latest "1.1.0" returns false.
        /// </summary>
        private bool IsNewerVersion(string installed, string latest)
        {
            // Compare versions using System.Version for semantic versioning comparison
            Version installedVersion = new Version(installed.Split('-', '+')[0]);
            // System.Version takes two to four dot-separated integers, so a pre-release or build
            // suffix ("1.1.0-preview.1", "1.1.0+build") is cut off first. It compares them
            // numerically, so "1.0.10" is newer than "1.0.9"; a release is newer than its own
            // pre-release.
            Version latestVersion = new Version(latest.Split('-', '+')[0]);
            return latestVersion > installedVersion ||
                   (latestVersion == installedVersion && installed.Contains("-") && !latest.Contains("-"));
        }
    }

    /// <summary>
    /// Editor window that guides setup and, once setup is done, shows the web link and the test
    /// buttons. All drawing happens in OnGUI, which rebuilds the view from the scene, EditorPrefs
    /// and the cached server status on every repaint.
    /// </summary>
    public class BQStartWindow : EditorWindow
    {
        // Loading animation
        private bool isRequestInProgress = false;
        /// <summary>
        /// Shown beneath the setup UI while the init request runs. UpdateLoadingAnimation replaces
        /// it with "Installing" plus dots on its first tick.
        /// </summary>
        private string loadingText = "Loading";
        private int dotCount = 0;
        /// <summary>
        /// Compared with Time.realtimeSinceStartup so that the dots change at most twice per
        /// second.
        /// </summary>
        private float lastUpdateTime;

        // UI
        private GUIStyle linkStyle = null;
        private GUIStyle headerStyle = null;
        private GUIStyle windowStyle = null;
        private Texture2D backgroundTexture = null;
        private GUIStyle toggleStyle = null;
        private Color buttonDefaultColor = Color.white;
        private Color accentColor = new Color(0.98f, 0.961f, 0.02f);

        // EULA
        private bool eulaAccepted = false;

        /// <summary>
        /// EditorPrefs key for the setup secret. The secret is kept in the editor's per-user
        /// preferences rather than in any asset.
        /// </summary>
        private static string PREFKEY_SETUP_SECRET = "ECL_SETUP_SECRET";
        private static string WEBSITE_REGISTER_URL = "https://console.vendor.example/register";
        private static string FEEDBACK_SURVEY_URL = "https://forms.vendor.example/feedback-survey";
        private static string SUPPORT_EMAIL = "support@vendor.example";

        /// <summary>
        /// Refreshed with FindObjectOfType on every OnGUI and in ShowWindow. It is null when the
        /// open scene has no PelnoVo component.
        /// </summary>
        private static PelnoVo _pelnoVo = null;
        private bool _statusRequestInProgress = false;
        /// <summary>
        /// Null until a status request succeeds. A failed request leaves it null, so OnGUI sends
        /// the request again on a later repaint.
        /// </summary>
        private GetEditorStatusData _editorStatus;
        private string setupSecret;


        /// <summary>
        /// With onlyIfNotSetup false the window always opens. With true it opens only when no
        /// PelnoVo component exists or its ApiKey is empty. GetWindow reuses an open window instead
        /// of creating a second one.
        /// </summary>
        public static void ShowWindow(bool onlyIfNotSetup = false)
        {
            _pelnoVo = FindObjectOfType<PelnoVo>();
            if (!onlyIfNotSetup || _pelnoVo == null || string.IsNullOrEmpty(_pelnoVo.ApiKey))
            {
                PelnoVo.EditorDebugLog("WELLEZA not setup. Showing window");
                BQStartWindow window =
                    (BQStartWindow)EditorWindow.GetWindow(typeof(BQStartWindow), false, "PelnoVo");
                window.minSize = new Vector2(500, 300);
            }
        }

        /// <summary>
        /// Builds each cached style or texture only while it is null, so calling this from every
        /// OnGUI costs little after the first pass. It runs inside OnGUI because GUI.skin is only
        /// available there. Setting a field back to null, as OnPlayModeStateChanged does, makes the
        /// next call rebuild it.
        /// </summary>
        private void initializeStyles()
        {
            if (linkStyle == null)
            {
                linkStyle = new GUIStyle(GUI.skin.label);
                linkStyle.normal.textColor = new Color(0.1f, 0.5f, 1);
                linkStyle.hover.textColor = Color.yellow;
                linkStyle.richText = true;
                linkStyle.wordWrap = true;
            }

            if (headerStyle == null)
            {
                headerStyle = new GUIStyle(EditorStyles.boldLabel);
                headerStyle.fontSize = 24;
                headerStyle.alignment = TextAnchor.MiddleCenter;
                headerStyle.normal.textColor = Color.white;
                headerStyle.richText = true;
            }

            if (toggleStyle == null)
            {
                toggleStyle = new GUIStyle(GUI.skin.toggle);
                // A 1x1 texture in the accent color. The same object serves as all three "on"
                // backgrounds, which OnDisable and OnPlayModeStateChanged rely on when they
                // destroy it.
                Texture2D accentTexture = new Texture2D(1, 1);
                accentTexture.SetPixel(0, 0, accentColor);
                accentTexture.Apply();
                toggleStyle.onNormal.background = accentTexture;
                toggleStyle.onHover.background = accentTexture;
                toggleStyle.onActive.background = accentTexture;
                toggleStyle.normal.textColor = Color.white;
            }

            if (backgroundTexture == null)
            {
                // A vertical gradient one pixel wide. Row y gets t = y / 127, so row 0 is
                // bottomColor and row 127 is topColor. Texture rows count upward from the bottom,
                // so the window shades from lighter at the top to darker at the bottom.
                int textureHeight = 128;
                backgroundTexture = new Texture2D(1, textureHeight);

                Color topColor = new Color(0.043f, 0.055f, 0.357f);
                Color bottomColor = new Color(0.021f, 0.027f, 0.178f);

                for (int y = 0; y < textureHeight; y++)
                {
                    float t = (float)y / (textureHeight - 1);
                    Color color = Color.Lerp(bottomColor, topColor, t);
                    backgroundTexture.SetPixel(0, y, color);
                }

                backgroundTexture.Apply();
                backgroundTexture.wrapMode = TextureWrapMode.Repeat;
            }

            if (windowStyle == null)
            {
                windowStyle = new GUIStyle();
                windowStyle.normal.background = backgroundTexture;
            }
        }

        /// <summary>
        /// Paints the gradient over the whole window and draws the centered header before any
        /// content, so everything drawn afterwards sits on the background.
        /// </summary>
        private void doStyle()
        {
            initializeStyles();

            GUI.Box(new Rect(0, 0, position.width, position.height), GUIContent.none, windowStyle);

            GUI.backgroundColor = buttonDefaultColor;
            EditorGUIUtility.wideMode = true;
            EditorGUILayout.BeginVertical(EditorStyles.inspectorFullWidthMargins);
            EditorGUILayout.BeginHorizontal(GUILayout.Height(30));
            GUILayout.FlexibleSpace();
            GUILayout.Label("PelnoVo<color=#faf505>!</color>", headerStyle, GUILayout.Height(30));
            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal();
            EditorGUILayout.BeginVertical(EditorStyles.inspectorDefaultMargins);
            EditorGUILayout.EndVertical();
            EditorGUILayout.EndVertical();
        }

        void OnGUI()
        {
            doStyle();
            // Read on every repaint, so a secret written by doSetup is picked up on the next
            // frame.
            setupSecret = EditorPrefs.GetString(PREFKEY_SETUP_SECRET, "");


            _pelnoVo = FindObjectOfType<PelnoVo>();


            // Check if we are already setup
            if (_pelnoVo == null || string.IsNullOrEmpty(_pelnoVo.ApiKey) || (_editorStatus != null && !_editorStatus.registered && string.IsNullOrEmpty(setupSecret)))
            {
                // The setup view is used when there is no component, no API key, or when the
                // server reports the project unregistered and this machine holds no secret to
                // build the registration link. A key with a stored secret but no registration
                // still gets the link view.
                _showSetupUI();
            }
            else
            {
                _showAlreadySetupUI();
            }

            // Sends at most one status request at a time, and only while no status is cached.
            // StatusWebRequestAsync stores the result itself, so the returned task is not awaited
            // here.
            if (_editorStatus == null && !_statusRequestInProgress && _pelnoVo != null && !string.IsNullOrEmpty(_pelnoVo.ApiKey))
            {
                StatusWebRequestAsync(_pelnoVo.ApiKey);
            }


            // Uses the singleton's throttle, which the inspector shares, so a check already
            // running for either one is not restarted by the other.
            if (BQPackageVersionChecker.Instance.ShouldCheck())
            {
                BQPackageVersionChecker.Instance.CheckInstalledVersion();
            }

            showVersionInfo();
            _showFeedbackLinks();
        }

        private void _showSetupUI()
        {
            string setupText =
                "No PelnoVo GameObject is detected in this scene.\n\nOpen your game's first scene and click the <b><color=green>Setup</color></b> button to start getting error messages in the cloud for your project.\n\nThis will automatically:\n- Get an API key for your project\n- Create a GameObject in your current scene\n- Create a link to our website to quickly setup an account associated with this project\n";

            GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
            labelStyle.richText = true;
            labelStyle.wordWrap = true;
            GUILayout.Label(setupText, labelStyle);
            GUILayout.Space(10);

            // The Setup button appears only after the agreement toggle is ticked. Once it is
            // ticked the toggle is no longer drawn, and because eulaAccepted is a plain private
            // field it resets when the window is recreated.
            if (eulaAccepted)
            {
                GUI.backgroundColor = Color.green;
                if (GUILayout.Button("Setup"))
                {
                    // Passes the current component, which may be null; in that case doSetup
                    // creates one.
                    doSetup(_pelnoVo);
                }
            }
            else
            {
                GUI.backgroundColor = accentColor;
                eulaAccepted = GUILayout.Toggle(eulaAccepted, "I agree to the PelnoVo End User License Agreement and Privacy Policy", toggleStyle);
                GUI.backgroundColor = buttonDefaultColor;
                GUILayout.Space(10);
                if (GUILayout.Button("End User License Agreement", linkStyle))
                {
                    Application.OpenURL("https://www.vendor.example/legal/eula");
                }

                if (GUILayout.Button("Privacy Policy", linkStyle))
                {
                    Application.OpenURL("https://www.vendor.example/legal/privacy");
                }
            }

            GUI.backgroundColor = buttonDefaultColor;

            if (isRequestInProgress)
            {
                GUILayout.Label(loadingText, EditorStyles.boldLabel);
                // Repaint keeps requesting frames so that the dots advanced by
                // UpdateLoadingAnimation stay visible while the request runs.
                Repaint();
            }

            GUILayout.Space(50);

            // Shown when a key exists but the server says it was never registered. Pressing Setup
            // then writes a new key onto the same component.
            if (_pelnoVo != null && !string.IsNullOrEmpty(_pelnoVo.ApiKey) && _editorStatus != null && !_editorStatus.registered)
            {
                string partialSetupText = "<b><color=red>Partial Setup Detected</color></b>\nIt looks like someone started the setup process for this project but never associated it with an account on our website.\n\nYou can redo the setup by clicking the <b><color=green>Setup</color></b> button. \n<b>This will setup your game as a new project and it will no longer be associated with any data that has already been sent to our servers.</b>";
                GUILayout.Label(partialSetupText, labelStyle);
            }
        }

        private void _showAlreadySetupUI()
        {
            string apiKey = "";
            if (_pelnoVo != null)
            {
                apiKey = _pelnoVo.ApiKey;
            }

            string text =
                "<b>The library is setup in your project.</b>\n\nUse this link to access the web interface and see errors for your game in the cloud.\n";
            GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
            labelStyle.richText = true;
            labelStyle.wordWrap = true;
            GUILayout.Label(text, labelStyle);
            GUILayout.Space(10);
            // For an API key abc and a secret s1 this is WEBSITE_REGISTER_URL + "/abc/s1". With no
            // stored secret the link ends in a slash.
            string webUrl = WEBSITE_REGISTER_URL + "/" + apiKey + "/" + setupSecret;
            if (GUILayout.Button("<color=#19AFFF>" + webUrl + "</color>", linkStyle))
            {
                Application.OpenURL(webUrl);
            }

            if (GUILayout.Button("Copy link to Clipboard"))
            {
                EditorGUIUtility.systemCopyBuffer = webUrl;
                Debug.Log("Link copied to clipboard.");
            }

            GUILayout.Space(15);
            GUI.backgroundColor = Color.red;
            if (Application.isPlaying)
            {
                if (GUILayout.Button("Send Test Exception"))
                {
                    // Thrown straight out of OnGUI so that it reaches the log as an unhandled
                    // exception while the game is playing.
                    throw new Exception("PelnoVo Test Exception");
                }

                if (GUILayout.Button("Send Test Error Message"))
                {
                    Debug.LogError("PelnoVo Test Error Message");
                }
            }
            else
            {
                // In edit mode the buttons are drawn disabled so they stay visible. GUI.enabled is
                // restored afterwards so later controls remain clickable.
                GUI.enabled = false;
                if (GUILayout.Button("Send Test Exception (Must be in Play Mode)"))
                {
                }

                if (GUILayout.Button("Send Test Error Message (Must be in Play Mode)"))
                {
                }

                GUI.enabled = true;
            }

            GUI.backgroundColor = buttonDefaultColor;
        }

        private void showVersionInfo()
        {
            GUILayout.Space(20);


            // The checker's fields are read directly, so before they are set both labels show
            // "Checking...".
            GUILayout.Label("Installed Version: " + (BQPackageVersionChecker.Instance.installedVersion ?? "Checking..."));
            GUILayout.Label("Latest Version: " + (BQPackageVersionChecker.Instance.latestVersion ?? "Checking..."));

            // This message stays whenever no check has completed, including after an attempt that
            // did not finish, until a later attempt allowed by ShouldCheck succeeds.
            if (!BQPackageVersionChecker.Instance.checkCompleted)
            {
                GUILayout.Label("Version check in progress...");
            }
            else if (BQPackageVersionChecker.Instance.isUpdateAvailable)
            {
                GUI.backgroundColor = Color.green;
                if (GUILayout.Button("Plugin Update Available"))
                {
                    OpenPackageManager();
                }

                GUI.backgroundColor = buttonDefaultColor;
            }
            else if (BQPackageVersionChecker.Instance.installedVersion != null &&
                     BQPackageVersionChecker.Instance.latestVersion != null)
            {
                GUILayout.Label("Your plugin is up to date.");
            }
        }

        private void _showFeedbackLinks()
        {
            GUILayout.Space(20);
            GUILayout.Label("PelnoVo is in beta. Please give us your feedback by completing this short survey:");
            if (GUILayout.Button("<color=#19AFFF>" + FEEDBACK_SURVEY_URL + "</color>", linkStyle))
            {
                Application.OpenURL(FEEDBACK_SURVEY_URL);
            }

            GUILayout.Space(20);
            // Spaces in the subject are written as %20 because the mailto link is passed on as a
            // URI.
            string emailLink = "mailto:" + SUPPORT_EMAIL + "?subject=PelnoVo%20Support%20Request";
            if (GUILayout.Button("<color=#19AFFF>You can also email us at " + SUPPORT_EMAIL + "</color>", linkStyle))
            {
                Application.OpenURL(emailLink);
            }
        }

        private void OpenPackageManager()
        {
            // Opens the Package Manager window on this package's entry.
            UnityEditor.PackageManager.UI.Window.Open(BQPackageVersionChecker.packageName);
        }


        /// <summary>
        /// If the server returns no init data, it returns before touching the scene. Otherwise it
        /// creates a PelnoVo GameObject when none was passed, writes the new API key to it and
        /// stores the secret in EditorPrefs. It then marks the object and its scene dirty so that
        /// saving the scene keeps the key.
        /// </summary>
        async void doSetup(PelnoVo existingLogger = null)
        {
            // gets all the data we need from the server
            GetEditorInitData editorInitData = await InitWebRequestAsync();
            if (editorInitData == null) return;

            // create the component object if it doesn't exist
            if (existingLogger == null)
            {
                GameObject loggerObject = new GameObject("PelnoVo");
                // Moves the new object to the top of the scene's root list.
                loggerObject.transform.SetAsFirstSibling();
                existingLogger = loggerObject.AddComponent<PelnoVo>();
            }


            existingLogger.ApiKey = editorInitData.apiKey;
            EditorPrefs.SetString(PREFKEY_SETUP_SECRET, editorInitData.secretKey);

            EditorUtility.SetDirty(existingLogger.gameObject);
            EditorSceneManager.MarkSceneDirty(existingLogger.gameObject.scene);
            // Selecting the object shows the new component in the inspector.
            Selection.activeGameObject = existingLogger.gameObject;


            Debug.Log("PelnoVo component setup.");
        }

        /// <summary>
        /// Posts application info as JSON to the editor-init endpoint and returns the parsed reply,
        /// or null on a network error, an HTTP error or an exception. The loading flag and the
        /// animation hook are set before the send and undone in finally on every path, so the setup
        /// view does not stay on the loading text.
        /// </summary>
        private async Task<GetEditorInitData> InitWebRequestAsync()
        {
            isRequestInProgress = true;
            EditorApplication.update += UpdateLoadingAnimation;
            try
            {
                PostEditorInit initRequestData = new PostEditorInit();
                initRequestData.applicationInfo.Initialize();
                using (var request = new UnityWebRequest(ServerAPI.GetUrl(ServerAPI.EditorInit), "POST"))
                {
                    string jsonText = JsonUtility.ToJson(initRequestData);
                    Debug.Log("Posting to ServerAPI.EditorInit: " + jsonText);
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonText);

                    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    request.downloadHandler = new DownloadHandlerBuffer();
                    request.SetRequestHeader("Content-Type", "application/json");

                    var operation = request.SendWebRequest();
                    while (!operation.isDone)
                    {
                        // Task.Yield hands control back to the editor between polls, so the window
                        // stays responsive while the request is pending.
                        await Task.Yield();
                    }

                    bool error = request.isNetworkError || request.isHttpError;
                    if (!error)
                    {
                        string jsonResponse = request.downloadHandler.text;
                        Debug.Log("Response received from ServerAPI.EditorInit");
                    
                        return JsonUtility.FromJson<GetEditorInitData>(jsonResponse);
                    }
                    else
                    {
                        Debug.LogError("Error: " + request.error);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return null;
            }
            finally
            {
                isRequestInProgress = false;
                EditorApplication.update -= UpdateLoadingAnimation;
            }
        }


        /// <summary>
        /// Follows the same request pattern as InitWebRequestAsync, posting the API key and the
        /// library version to the status endpoint. On success the parsed reply is cached in
        /// _editorStatus, which OnGUI reads to choose the view. The flag is cleared and Repaint is
        /// called in finally, so OnGUI sees the outcome without waiting for user input.
        /// </summary>
        private async Task<GetEditorStatusData> StatusWebRequestAsync(string apiKey)
        {
            _statusRequestInProgress = true;
            try
            {
                PostEditorStatus statusRequestData = new PostEditorStatus();
                statusRequestData.apiKey = apiKey;
                statusRequestData.clientLibraryVersion = VersionInfo.VersionInt;
                statusRequestData.clientLibraryVersionString = VersionInfo.VersionString;
                
                using (var request = new UnityWebRequest(ServerAPI.GetUrl(ServerAPI.EditorStatus), "POST"))
                {
                    string jsonText = JsonUtility.ToJson(statusRequestData);
                    Debug.Log("Posting to ServerAPI.EditorStatus: " + jsonText);
                    byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonText);

                    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    request.downloadHandler = new DownloadHandlerBuffer();
                    request.SetRequestHeader("Content-Type", "application/json");

                    var operation = request.SendWebRequest();
                    while (!operation.isDone)
                    {
                        await Task.Yield();
                    }

                    bool error = request.isNetworkError || request.isHttpError;
                    if (!error)
                    {
                        string jsonResponse = request.downloadHandler.text;
                        Debug.Log("Response from ServerAPI.EditorStatus: " + jsonResponse);
                    
                        _editorStatus = JsonUtility.FromJson<GetEditorStatusData>(jsonResponse);
                        return _editorStatus;
                    }
                    else
                    {
                        Debug.LogError("Error: " + request.error);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return null;
            }
            finally
            {
                _statusRequestInProgress = false;
                Repaint();
            }
        }

        /// <summary>
        /// Hooked onto EditorApplication.update only while the init request runs. Every 0.5 s
        /// dotCount steps 0, 1, 2, 3, 0, which gives "Installing", "Installing.", "Installing..",
        /// "Installing..." and then starts over.
        /// </summary>
        void UpdateLoadingAnimation()
        {
            if (Time.realtimeSinceStartup - lastUpdateTime > 0.5f)
            {
                lastUpdateTime = Time.realtimeSinceStartup;
                dotCount =
                    (dotCount + 1) %
                    4; // Cycle through 0-3 to represent increasing dots, wrapping around to no dots after 3 dots
                loadingText = "Installing" + new string('.', dotCount);
            }
        }


        /// <summary>
        /// Paired with the unsubscription in OnDisable so that a closed window stops receiving
        /// play-mode events.
        /// </summary>
        private void OnEnable()
        {
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
        }

        /// <summary>
        /// After entering play mode or edit mode the cached styles are dropped. Because every field
        /// is back to null, initializeStyles rebuilds them from the current skin on the next OnGUI.
        /// </summary>
        void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            // Check if we're entering play mode or edit mode
            if (state == PlayModeStateChange.EnteredPlayMode || state == PlayModeStateChange.EnteredEditMode)
            {
                // Reset the cached styles. Their textures are made in code, so they are destroyed
                // first, as OnDisable does; the toggle's three backgrounds are one texture.
                if (backgroundTexture != null)
                    DestroyImmediate(backgroundTexture);
                if (toggleStyle != null && toggleStyle.onNormal.background != null)
                    DestroyImmediate(toggleStyle.onNormal.background);
                linkStyle = null;
                headerStyle = null;
                toggleStyle = null;
                backgroundTexture = null;
                windowStyle = null;
            }
        }

        /// <summary>
        /// Releases the textures built in code, since destroying them is left to this window.
        /// </summary>
        private void OnDisable()
        {
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            // Destroy stuff on close:
            if (backgroundTexture != null)
            {
                DestroyImmediate(backgroundTexture);
            }

            if (toggleStyle != null)
            {
                // The toggle's three backgrounds are one texture. After the first
                // DestroyImmediate, Unity's overloaded == makes it compare equal to null, so the
                // other two checks skip it.
                if (toggleStyle.onNormal.background != null)
                    DestroyImmediate(toggleStyle.onNormal.background);
                if (toggleStyle.onHover.background != null)
                    DestroyImmediate(toggleStyle.onHover.background);
                if (toggleStyle.onActive.background != null)
                    DestroyImmediate(toggleStyle.onActive.background);
            }
        }
    }


    /// <summary>
    /// InitializeOnLoad runs the static constructor when the editor loads and after each script
    /// reload, and _shown is reset each time.
    /// </summary>
    [InitializeOnLoad]
    public static class ProjectLoadHandler
    {
        private static bool _shown;

        static ProjectLoadHandler()
        {
            _shown = false;
            EditorApplication.update += OpenWindowOnLoad;
        }

        /// <summary>
        /// It unsubscribes on its first tick, so it runs once per load, on the first editor update
        /// rather than inside the static constructor. Outside play mode it opens the window only
        /// when the project is not set up.
        /// </summary>
        static void OpenWindowOnLoad()
        {
            EditorApplication.update -= OpenWindowOnLoad;
            if (!_shown && !Application.isPlaying)
            {
                _shown = true;
                BQStartWindow.ShowWindow(true);
            }
        }
    }
}
