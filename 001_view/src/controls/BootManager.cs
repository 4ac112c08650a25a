using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Utils;
using network;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using utils;
using utils.facebook;
using Fabric.Crashlytics;
using UnityEngine.UI;
using services;
using ui.screens;
using TMPro;

namespace controls
{
  public class BootManager : MonoBehaviour
  {
    public static bool IsFB = false;
    private const float SERVER_PROCESS_TIME = 30f;

    private bool finalized;
    private bool disableContinueButtons;
    private int serverTaskIndex;
    private int maxServerTaskIndex;
    private DateTime firstServerProcessStartTime;
    private string lastBootStepFailureReason = "Unknown";
    private int bootServerIndex;
    private DateTime contextOutTime;
    private bool fbInitiated;
    private bool masterServerConnected;
    private bool shouldReportOnFailed = true;
    private string deviceID;
    private float timeFromStartBoot;
    private float timeFromLastBoot;
    private Transform bootUi;
    private int currentBootIndex = 0;
    private float assetBundlesProgressOverride = -1;

    private Coroutine serverTimer;
    private Tween StartServerProcessTween;
    private Transform spinner;
    private Transform progressBarContainer;
    private Image progressBarFill;
    private TMP_Text progressBarText;
    private int currentProgress;
    private float progressBarUpdatedTime;
    private float startTime;
    private Transform connectionContainer;
    private Transform connectButton, proceedAsGuessButton;
    private bool firstRunEver;
    private bool isBootRetry;

    private string[] tips = new string[] {
      "Connect with Facebook to challenge your friends",
      "Match 4 pieces to get an extra move",
      "Earn trophies to unlock new studios",
      "Keep an eye on the clock, turns are time limited",
      "Match blue pieces to charge your booster",
      "Make sure to use your booster when it's fully charged",
      "You can match two special pieces together, no matter their color",
      "Each player has 2 moves per turn",
      "Match 5 pieces to create a lightning piece",
      "You can change outfits in the customization screen",
      "Tap your character to send emotes to the other player",
      "Match Masters is even more fun with friends, don't forget to invite them!",
      "Connect with Facebook to save your progress",
      "Some boosters are rarer than others",
      "Check the store for time limited special offers",
      "Your opponent collects red pieces to charge his booster",
      "Using your booster does not cost a move",
      "Open booster boxes to get Boosters at a discount!",
      "Collect outfit parts to unlock cool new outfits",
      "The Shuffler lets you shuffle the board once per game",
      "Win the game to keep your booster!",
      "Win the game to keep your booster!",
      "The Hammer can be used once per game to remove any piece from the board",
      "Reach Studio 3 to unlock The Hammer",
      "Reach Studio 4 to unlock The Shuffler",
      "Earn stars to fill your Star Prize!",
      "Join a team to get free boosters!",
      "Work with your teammates to fill your Team Box",
      "Each Masters League season lasts one month",
      "Reach <sprite name=\"trophy\">3200 to enter the Masters League",
      "Seasonal Masters League outfits can only be earned that season",
      "Beat your opponent by a large margin to earn 3 stars!",
      "Masters League games are played with a random Mixer",
      "The Detonator can only be activated if there are special pieces on the board",
      "Helping your teammates does not cost you boosters",
      "Every star you earn also fills up your team box",
      "You can request one booster from your teammates every day",
      "You earn coins every time you help out a teammate",
      "You can win rare Diamond Boosters on the weekend tournament",
      "Daily Tournament scores do not count towards your high score",
      "Win 3 games in a row to become on fire",
      "You earn double trophies when you're On Fire"
  };

    enum BootProcess
    {
      Start,
      Platfrom,
      Social,
      Server,
      Version,
      BranchIO,
      Photon,
      Purchaser,
      FacebookManager,
      Firebase,
      Heyzap,
      IronSource,
      FacebookFriends,
      Prefabs,
      Notification,
      WaitForAssetBundles,
      AppsFlyer,
      FBConnection,
      GameAnalytics,
      Done
    };

    List<BootProcess> bootServerSteps = new List<BootProcess>
    {
      BootProcess.Start,
      BootProcess.Platfrom,
      BootProcess.Social,
      BootProcess.Server,
      BootProcess.Version,
      BootProcess.BranchIO,
      BootProcess.Photon,
      BootProcess.FacebookManager,
      BootProcess.Purchaser,
      BootProcess.Firebase,
      BootProcess.IronSource,
      BootProcess.AppsFlyer,
      BootProcess.Notification,
      BootProcess.WaitForAssetBundles,
      BootProcess.FBConnection,
      BootProcess.GameAnalytics,
      BootProcess.Done,
    };

    private void Awake()
    {
      DontDestroyOnLoad(gameObject);
      DOTween.SetTweensCapacity(500, 250);
      ErrorHandler.Instance.Init();

      contextOutTime = DateTime.UtcNow;

      bootUi = transform.Find("BootUI");
      spinner = bootUi.Find("Spinner");
      spinner.gameObject.SetActive(false);

      progressBarContainer = bootUi.Find("ProgressBar");
      progressBarFill = progressBarContainer.Find("Fill").GetComponent<Image>();
      progressBarText = progressBarContainer.Find("TextCount").GetComponent<TMP_Text>();

      connectionContainer = transform.Find("BootUI/Connection");
      loadingText = transform.Find("BootUI/LoadingText").GetComponent<TMP_Text>();

      buttonContactSupport = transform.Find("BootUI/ButtonContactSupport").GetComponent<Button>();

      connectButton = connectionContainer.Find("ConnectButton");
      proceedAsGuessButton = connectionContainer.Find("ProceedAsGuessButton");

      firstServerProcessStartTime = DateTime.UtcNow;
      progressBarContainer.gameObject.SetActive(false);
      UpdateProgressBar(0, false);
    }

    private void OnDestroy()
    {
      FinalizeBootScene();
    }

    private void OnApplicationPause(bool isPaused)
    {
      if (isPaused)
      {
        contextOutTime = DateTime.UtcNow;
        Debug.LogFormat("BootManager - out of context at {0}", contextOutTime);
        return;
      }

      double time = DateTime.UtcNow.Subtract(contextOutTime).TotalSeconds;
      Debug.LogFormat(
        "BootManager - back to context at {0}. Time spent out of context: {1}", DateTime.UtcNow, time
      );

      if (time > 60 && !finalized)
      {
        buttonContactSupport.transform.localScale = Vector3.zero;
        StopServerProcess();
        maxServerTaskIndex = 0;
        lastBootStepFailureReason = "Unknown";
        firstServerProcessStartTime = DateTime.UtcNow;
        shouldReportOnFailed = true;
        DOVirtual.DelayedCall(
          0.5f, () => { StartServerProcess(); }
        );
      }
    }

    void Start()
    {
      Application.targetFrameRate = 60;

      startTime = Time.time;
      firstRunEver = false;

      // testing stuff
      InitDevelopmentMode();

      GetDeviceId();
      
      SetUserSource();

      connectionContainer.localScale = Vector3.zero;

      spinner.DORotate(new Vector3(0, 0, -360f), 2f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

      Screen.sleepTimeout = SleepTimeout.NeverSleep;

      fbInitiated = masterServerConnected = false;

      SoundsManager.Init();

      buttonContactSupport.transform.localScale = Vector3.zero;
      buttonContactSupport.onClick.AddListener(OnContactSupportClick);

      if (string.IsNullOrEmpty(PlayerPrefs.GetString("tip")))
      {
        loadingText.text = "Welcome to Match Masters";
        PlayerPrefs.SetString("tip", "tip");
        firstRunEver = true;
      }
      else
      {
        loadingText.text = "Tip: " + tips.Sample();
      }

      firstServerProcessStartTime = DateTime.UtcNow;
      shouldReportOnFailed = true;

      StartServerProcess();

      Debug.Log("Start async loading");
      StartCoroutine(LoadScene("MainGame3d"));
    }

    private void SetUserSource()
    {
      if (Application.platform == RuntimePlatform.Android)
      {
        MainUser.Instance.userSource = "android";
      }
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
        MainUser.Instance.userSource = "ios";
      }
      else if (Application.platform == RuntimePlatform.WebGLPlayer)
      {
        MainUser.Instance.userSource = "webgl";
      }
      else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.LinuxEditor)
      {
        MainUser.Instance.userSource = "editor";
      }
      else
      {
        MainUser.Instance.userSource = "unknown";
      }
    }

    private void Update()
    {
      if (PhotonNetworkManager.Instance != null)
      {
        PhotonNetworkManager.Instance.Service();
      }

      if (bootUi.GetComponent<Canvas>().worldCamera == null)
      {
        bootUi.GetComponent<Canvas>().worldCamera = Camera.main;
      }

      if (shouldReportOnFailed)
      {
        if (DateTime.UtcNow.Subtract(firstServerProcessStartTime).TotalSeconds > SERVER_PROCESS_TIME)
        {
          shouldReportOnFailed = false;
        }
      }

      if (currentProgress < 100 && Time.time - progressBarUpdatedTime > 0.5f && progressBarContainer.gameObject.activeInHierarchy)
      {
        progressBarUpdatedTime = Time.time;
        CheckProgress();
      }
    }

    private void StartServerProcess()
    {
      Debug.Log("StartServerProcess");
      PhotonNetworkManager.ClearEvents();
      
      progressBarContainer.gameObject.SetActive(true);

      serverTaskIndex = 0;
      serverTimer = StartCoroutine(ServerTimer());
      timeFromStartBoot = Time.time;
      timeFromLastBoot = Time.time;
      currentBootIndex++;
      MainUser.Instance.ClearOnUserStateUpdated();
      NextServerProcess(currentBootIndex);
    }

    private void StopServerProcess()
    {
      Debug.Log("StopServerProcess");
      
      PhotonNetworkManager.ClearEvents();

      if (spinner != null)
      {
        spinner.gameObject.SetActive(false);
      }

      if (serverTimer != null)
      {
        StopCoroutine(serverTimer);
      }
      if (PhotonNetworkManager.Instance != null)
      {
        PhotonNetworkManager.Instance.Disconnect();
      }
    }

    private void InitBranchIO(int bootIndex)
    {
      Branch.initSession(CallbackWithBranchUniversalObject);
      NextServerProcess(bootIndex);
    }

    void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
    {
      if (error != null)
      {
        Debug.LogError("Branch - CallbackWithBranchUniversalObject Error: " + error);
        lastBootStepFailureReason = "Branch - CallbackWithBranchUniversalObject Error: " + error;
      }
      else
      {
        Debug.Log("Branch - initialization completed: ");
        Debug.Log("Branch - Universal Object: " + universalObject.ToJsonString());
        Debug.Log("Branch - Link Properties: " + linkProperties.ToJsonString());
      }

      string departingUserParamName = null;
      if (universalObject != null && universalObject.metadata.GetCustomMetadata().ContainsKey("fid"))
        departingUserParamName = universalObject.metadata.GetCustomMetadata()["fid"];
      else if (linkProperties != null && linkProperties.controlParams.ContainsKey("fid"))
        departingUserParamName = linkProperties.controlParams["fid"];

      string teamShareIdParamName = null;
      string teamInviteCodeParamName = null;

      if (universalObject != null && universalObject.metadata.GetCustomMetadata().ContainsKey("tid"))
      {
        teamShareIdParamName = universalObject.metadata.GetCustomMetadata()["tid"];
        if (universalObject.metadata.GetCustomMetadata().ContainsKey("tic"))
          teamInviteCodeParamName = universalObject.metadata.GetCustomMetadata()["tic"];
      }
      else if (linkProperties != null && linkProperties.controlParams.ContainsKey("tid"))
      {
        teamShareIdParamName = linkProperties.controlParams["tid"];
        if (linkProperties.controlParams.ContainsKey("tic"))
          teamInviteCodeParamName = linkProperties.controlParams["tic"];
      }

      string refUserIdParamName = null;
      string refContextParamName = null;
      string refExtraParamName = null;

      if (universalObject != null && universalObject.metadata.GetCustomMetadata().ContainsKey("ruid"))
      {
        refUserIdParamName = universalObject.metadata.GetCustomMetadata()["ruid"];
        if (universalObject.metadata.GetCustomMetadata().ContainsKey("rco"))
          refContextParamName = universalObject.metadata.GetCustomMetadata()["rco"];
        if (universalObject.metadata.GetCustomMetadata().ContainsKey("rex"))
          refExtraParamName = universalObject.metadata.GetCustomMetadata()["rex"];
      }
      else if (linkProperties != null && linkProperties.controlParams.ContainsKey("ruid"))
      {
        refUserIdParamName = linkProperties.controlParams["ruid"];
        if (linkProperties.controlParams.ContainsKey("rco"))
          refContextParamName = linkProperties.controlParams["rco"];
        if (linkProperties.controlParams.ContainsKey("rex"))
          refExtraParamName = linkProperties.controlParams["rex"];
      }

      AppsFlyerTrackerCallbacks.DeepLinkDataReceivied(departingUserParamName, teamShareIdParamName, teamInviteCodeParamName, refUserIdParamName, refContextParamName, refExtraParamName);
    }

    private void NextServerProcess(int bootIndex)
    {
      if (currentBootIndex != bootIndex) {
        Debug.LogFormat("Ignoring NextServerProcess - ({0}): boot index: {1}, currentBootIndex: {2}", serverTaskIndex, bootIndex, currentBootIndex);
        return;
      }
      serverTaskIndex++;

      Debug.LogFormat("Boot ({0}): {1} -> {2} (Time —\u00A0{3}/{4}), boot index: {5}", serverTaskIndex, bootServerSteps[serverTaskIndex - 1], bootServerSteps[serverTaskIndex], Time.time - timeFromLastBoot, Time.time - timeFromStartBoot, bootIndex);

      if (maxServerTaskIndex < serverTaskIndex)
      {
        maxServerTaskIndex = serverTaskIndex;
      }

      timeFromLastBoot = Time.time;
      switch (bootServerSteps[serverTaskIndex])
      {
        case BootProcess.Server:
          MetaGameServerManager.Instance.Authenticate(MainUser.Instance.deviceID, null, (result) => { OnAuthenticatedWithMetaServer(bootIndex, result); });
          break;
        case BootProcess.Platfrom:
          NextServerProcess(bootIndex);
          break;
        case BootProcess.Social:
          if (!firstRunEver && 
              Application.platform == RuntimePlatform.Android &&
              !PlayerPrefs.HasKey("preventGPGSLoginOnStartup")
          )
          {
            services.social.SocialProvidersWrapper.RemoveAllLoginListeners();
            services.social.SocialProvidersWrapper.onLogin += (result) =>
            {
              Debug.Log($"SocialProvidersWrapper login result: {result}");
              if (!result)
              {
                PlayerPrefs.SetInt("preventGPGSLoginOnStartup", 1);
              }
            };
            services.social.SocialProvidersWrapper.LogIn();
          }
          NextServerProcess(bootIndex);
          break;
        case BootProcess.Version:
          if (!CheckForNewGameVersion())
          {
            NextServerProcess(bootIndex);
          }
          break;
        case BootProcess.BranchIO:
          InitBranchIO(bootIndex);
          break;
        case BootProcess.Purchaser:
          PurchaseHandler.Create((result) => { OnPurchasingInitialized(bootIndex, result); });
          NextServerProcess(bootIndex);
          break;
        case BootProcess.FacebookManager:
          FBManager.Init((result) => { OnFacebookInit(bootIndex, result); }, OnFacebookHide);
          break;
        case BootProcess.Firebase:
          FirebaseClient.Instance.Init();
          NextServerProcess(bootIndex);
          break;
        case BootProcess.GameAnalytics:
          GameAnalyticsSDK.GameAnalytics.Initialize();
          NextServerProcess(bootIndex);
          break;
        case BootProcess.IronSource:
          services.IronSourceManager.Init(MainUser.Instance.GetUserState().userId, Configurations.general.useUnityAds);
          NextServerProcess(bootIndex);
          break;
        case BootProcess.Notification:
          PushNotifications.Init();
          GetAdvertisingId();
          NextServerProcess(bootIndex);
          break;
        case BootProcess.AppsFlyer:
          {
            Debug.Log("BootProcess.AppsFlyer");
            AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
            AppsFlyer.setCustomerUserID(MainUser.Instance.GetUserState().userId);

            NextServerProcess(bootIndex);
          }
          break;
        case BootProcess.Photon:
          PhotonNetworkManager.onConnectedToMaster += (roomName, isOpen) =>
          {
            Debug.LogFormat("Found a pending room id:{0} isOpen:{1} ", roomName, isOpen);
            PhotonNetworkManager.Instance.PendingRoomID = roomName;
            PhotonNetworkManager.Instance.IsPendingRoomOpen = isOpen;
            OnNetworkControllerConnected(bootIndex, roomName);
          };
          if (PhotonNetworkManager.Instance.IsConnectedAndReady)
          {
            PhotonNetworkManager.Instance.Reconnect();
          }
          else
          {
            PhotonNetworkManager.Instance.Connect(true);
          }
          break;
        case BootProcess.WaitForAssetBundles:
          if (serverTimer != null)
          {
            StopCoroutine(serverTimer);
          }
          StartCoroutine(WaitForAssetBundles(bootIndex));
          break;
        case BootProcess.FBConnection:
          if (!MainUser.IsFbConnected)
          {
            ShowConnectionButtons(bootIndex);
          }
          else
          {
            NextServerProcess(bootIndex);
          }
          break;
        case BootProcess.Done:
          Debug.Log("Boot - Done");
          isServerBootComplete = true;
          ServerBootComplete();
          break;
        default:
          Debug.LogError("Wrong boot task - " + bootServerSteps[serverTaskIndex]);
          break;
      }
    }

    private void OnNetworkControllerConnected(int bootIndex, string roomName)
    {
      if (bootServerSteps[serverTaskIndex] != BootProcess.Photon)
      {
        return;
      }

      masterServerConnected = true;
      PhotonNetworkManager.ClearEvents();
      NextServerProcess(bootIndex);
    }

    private void OnFacebookInit(int bootIndex, bool result)
    {
      if (!result)
      {
        Debug.LogError("Facebook init failed");
        lastBootStepFailureReason = "Facebook init failed";
      }
      if (MainUser.IsFbConnected && FBManager.IsLoggedIn)
      {
      }
      NextServerProcess(bootIndex);
    }

    private void OnPurchasingInitialized(int bootIndex, bool success)
    {
      Debug.Log($"BootManager::OnPurchasingInitialized success = {success}");
      if (success)
      {
        if (Application.platform != RuntimePlatform.IPhonePlayer && (Application.platform != RuntimePlatform.WebGLPlayer || FBManager.IsLoggedIn))
        {
          PurchaseHandler.Instance.Restore();
        }
      }
      else
      {
        Debug.Log("failed to initialize purchasing, trying again in 2 seconds");
        DOVirtual.DelayedCall(2f, () => { PurchaseHandler.Create((result) => { OnPurchasingInitialized(bootIndex, result); }); });
      }
    }

    private void OnAuthenticatedWithMetaServer(int bootIndex, MetaGameNetworkResponse response)
    {
      if (response.isSuccessful)
      {
        string checkSum = null;
        if (response.responseData["configChecksum"] != null)
        {
          checkSum = response.responseData["configChecksum"].Value<string>();
        }
        Configurations.Init(response.responseData["gameConfig"].Value<JObject>(), checkSum);

        MetaGameServerManager.Instance.StartPinger();
        PhotonNetworkManager.Instance.InitMasterAddress(Configurations.general.photonServerAddressProd);
        MainUser.SetThirdPartiesUserData();

        NextServerProcess(bootIndex);
      }
      else if (response.failureReason == "update_required")
      {
        var popup = PrefabManager.InstantiatePrefab<NewVersionPopup>(PrefabTypes.UI.NewVersionPopup);
        popup.Init(true, response.responseData["androidUpdateLink"].ToString(), response.responseData["iosUpdateLink"].ToString());
        StopServerProcess();
      }
      else if (response.failureReason == "user_banned")
      {
        var popup = PrefabManager.InstantiatePrefab<UserSuspendedPopup>(PrefabTypes.UI.UserSuspendedPopup);
        popup.Init(OnContactSupportClick);
        StopServerProcess();
      }
      else
      {
        Debug.Log("Could not authenticate, trying again in 2 seconds");
        lastBootStepFailureReason = response.failureReason;
        StopServerProcess();
        DOVirtual.DelayedCall(1f, StartServerProcess);
      }
    }

    public static void Reboot()
    {
      SceneManager.LoadScene("Boot");
    }

    private void InitDevelopmentMode()
    {
      if (!PlayerPrefs.HasKey("Development") || PlayerPrefs.GetString("Development") != false.ToString())
      {
        PlayerPrefs.SetString("Development", false.ToString());
      }
    }

    private void ServerBootComplete()
    {
      Debug.Log("Boot complete");
      FinalizeBootScene();

      if (MainUser.Instance.GetUserState() != null)
      {
        MetaGameServerManager.Instance.ReportEvent("boot_event", new Dictionary<string, object>
        {
          { "success", "true" },
          { "boot_step", bootServerSteps[maxServerTaskIndex].ToString() },
          { "failure_reason", lastBootStepFailureReason }
        });
      }
    }

    private void FinalizeBootScene()
    {
      if (finalized)
      {
        return;
      }
      try
      {
        Debug.Log("Finalize");
        finalized = true;
        shouldReportOnFailed = false;
        if (serverTimer != null)
        {
          StopCoroutine(serverTimer);
        }
        if (StartServerProcessTween != null)
        {
          StartServerProcessTween.Kill(false);
        }
        if (asyncLoader != null)
        {
          asyncLoader.allowSceneActivation = true;
        }
        Transform idlePs = transform.Find("IdlePs");
        if (idlePs != null)
        {
          idlePs.GetComponent<ParticleSystem>().Stop();
        }
        float delayBeforeStart = 0f;
        if (currentProgress < 100)
        {
          UpdateProgressBar(100);
          delayBeforeStart = 0.5f;
        }
        progressBarContainer.GetComponent<CanvasGroup>().DOFade(0, 0.35f).SetDelay(delayBeforeStart);
        var sequence = bootUi.GetComponent<CanvasGroup>().DOFade(0, 1)
          .SetDelay(0.5f + delayBeforeStart)
          .OnStart(() =>
          {
            AppManager.Flow.ScrollToStartSecton();
          })
          .OnComplete(() =>
          {
            Destroy(this.gameObject);
          });
      }
      catch (Exception e)
      {
        Crashlytics.RecordCustomException("Error while finalizng", e.Message, e.StackTrace);
      }
    }

    private AsyncOperation asyncLoader; 
    IEnumerator LoadScene(string scene)
    {
      yield return null;

      asyncLoader = SceneManager.LoadSceneAsync(scene);

      //Don't let the Scene activate until you allow it to
      asyncLoader.allowSceneActivation = false;
      while (asyncLoader.progress < 0.9f)
      {
        yield return null;
        Debug.Log("LOADING " + asyncLoader.progress + " - " + (Time.time - timeFromStartBoot));
      }
    }

    private void OnFacebookHide(bool isGameShown)
    {
      Time.timeScale = isGameShown ? 1 : 0;
    }

    private bool CheckForNewGameVersion()
    {
      if (Configurations.isGameClientUpdateNeeded())
      {
        var popup = PrefabManager.InstantiatePrefab<NewVersionPopup>(PrefabTypes.UI.NewVersionPopup);
        popup.Init(true, null, null);
        return true;
      }
      return false;
    }

    private void GetAdvertisingId()
    {
      Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
      {
        Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
        if (!PlayerPrefs.HasKey("advertisingId") || PlayerPrefs.GetString("advertisingId") != advertisingId)
        {
          PlayerPrefs.SetString("advertisingId", advertisingId);
          MetaGameServerManager.Instance.SetAdvertisingId(advertisingId, null);
        }
      });
    }

    private void GetDeviceId()
    {
      if (!PlayerPrefs.HasKey("deviceID"))
      {
        try
        {
          AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
          AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
          AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
          AndroidJavaClass secureSettings = new AndroidJavaClass("android.provider.Settings$Secure");
          string androidId = secureSettings.CallStatic<string>("getString", contentResolver, "android_id");
          PlayerPrefs.SetString("deviceID", androidId);
        }
        catch (Exception e)
        {
          Crashlytics.RecordCustomException("BootManager", "Error while trying to get the device ID", e.StackTrace);
          PlayerPrefs.SetString("deviceID", GameOps.GenerateRandomString(32, true));
        }
      }
      MainUser.Instance.deviceID = PlayerPrefs.GetString("deviceID");
    }

    private IEnumerator ServerTimer()
    {
      yield return new WaitForSeconds(SERVER_PROCESS_TIME);
      if (FBManager.WaitingForUserPermissions)
      {
        Debug.Log("waiting for facebook user permission, extending timer...");
        serverTimer = StartCoroutine(ServerTimer());
      }
      else
      {
        StopServerProcess();
        loadingText.text = "Connection problem, trying again...";
        ShowContactButton();
        serverTaskIndex = 0;
        if (StartServerProcessTween != null)
        {
          StartServerProcessTween.Kill(false);
        }
        StartServerProcessTween = DOVirtual.DelayedCall(1f, StartServerProcess);
      }
    }

    private void ShowConnectionButtons(int bootIndex)
    {
      if (serverTimer != null)
      {
        StopCoroutine(serverTimer);
      }

      shouldReportOnFailed = false;
      DOTween.Kill(spinner, false);
      float time = 0.35f;

      var sequence = DOTween.Sequence();
      sequence.Insert(0, spinner.DOScale(0, time));

      buttonContactSupport.gameObject.SetActive(false);
      connectionContainer.localScale = Vector3.zero;

      float delayBeforeStart = 0f;
      if (currentProgress < 100)
      {
        UpdateProgressBar(100);
        delayBeforeStart = 0.5f;
      }

      progressBarContainer.GetComponent<CanvasGroup>().DOFade(0, 0.35f).SetDelay(delayBeforeStart);

      if (Configurations.ENABLED(DEVELOPMENT_FLAG.SKIP_BOOT_FB_CONNECT))
      {
        sequence.InsertCallback(0.25f + delayBeforeStart, () =>
        {
          disableContinueButtons = true;
          CloseButtonsAndContinue(bootIndex);
        });
      }
      else
      {
        sequence.Insert(0.25f + delayBeforeStart, connectionContainer.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack));
      }

      connectButton.Find("TextReward").GetComponent<TextMeshProUGUI>().text = $"GET  <sprite name=large_coin>{Configurations.general.fbConnectCoinReward}";
      connectButton.GetComponent<Button>().onClick.RemoveAllListeners();
      proceedAsGuessButton.GetComponent<Button>().onClick.RemoveAllListeners();

      connectButton.GetComponent<Button>().onClick.AddListener(() =>
      {
        if (disableContinueButtons)
        {
          return;
        }
        Debug.Log("Facebook connect clicked");
        disableContinueButtons = true;
        FBManager.ConnectToFacebook((val) =>
        {
          if (val)
          {
            CloseButtonsAndContinue(bootIndex);
          }
          else
          {
            disableContinueButtons = false;
            lastBootStepFailureReason = "FB Login failed";
          }
        });
      });

      proceedAsGuessButton.GetComponent<Button>().onClick.AddListener(() =>
      {
        if (disableContinueButtons)
        {
          return;
        }
        disableContinueButtons = true;
        CloseButtonsAndContinue(bootIndex);
      });
    }

    private void CloseButtonsAndContinue(int bootIndex)
    {
      serverTimer = StartCoroutine(ServerTimer());
      float time = 0.35f;

      var sequence = DOTween.Sequence();
      sequence.Insert(0, connectionContainer.GetComponent<CanvasGroup>().DOFade(0, time));
      connectButton.GetComponent<Button>().onClick.RemoveAllListeners();
      proceedAsGuessButton.GetComponent<Button>().onClick.RemoveAllListeners();

      sequence.OnComplete(() =>
      {
        NextServerProcess(bootIndex);
      });
    }

    private void ShowContactButton()
    {
      if (buttonContactSupport.transform.localScale == Vector3.zero)
      {
        buttonContactSupport.transform.DOScale(1f, 1f).SetEase(Ease.OutElastic);

        if (MainUser.Instance.GetUserState() != null)
        {
          MetaGameServerManager.Instance.ReportEvent("boot_event", new Dictionary<string, object>
          {
            { "success", "false" },
            { "boot_step", bootServerSteps[maxServerTaskIndex].ToString() },
            { "failure_reason", lastBootStepFailureReason }
          });
        }
      }
    }

    private void OnContactSupportClick()
    {
      var mailId = ErrorHandler.Instance.SendCustomLogToServer();
      EMailWrapper.SendEmail(FailureString("mailId: " + mailId));
    }

    private string FailureString(string addition = "")
    {
      return $"--------\nPlatform: {Application.platform}\nRealtime since startup: {Time.realtimeSinceStartup}\nFailed boot step: {bootServerSteps[maxServerTaskIndex]}\nLast failure reason: {lastBootStepFailureReason}\n{addition}";
    }

    private bool needToDownloadAssetBundles()
    {
      var userState = MainUser.Instance.GetUserState();
      return userState == null || (MainUser.Instance.CurrentPopupOffer != null && MainUser.Instance.CurrentPopupOffer.templateId != null && !PopupSpecialOffer.CanDisplay(MainUser.Instance.CurrentPopupOffer));
    }

    private void CheckProgress()
    {
      float serverFull = Math.Min((serverTaskIndex + 1) / (bootServerSteps.Count - 3.0f), 1f); // - 3 to allow extra process steps due to connection issues
      float timeProgress = Math.Min((Time.time - startTime) / 20f, 1f);
      float assetBundlesProgress = assetBundlesProgressOverride == -1 ? Singleton<AssetBundlesManager>.Instance.AvargeDownloadingProgress() : assetBundlesProgressOverride;

      float progress;
      if (needToDownloadAssetBundles())
      {
        if (assetBundlesProgress == 1)
        {
          assetBundlesProgress = 0;
        }
        progress = serverFull * 0.1f + timeProgress * 0.2f + assetBundlesProgress * 0.6f;
      }
      else
      {
        progress = serverFull * 0.5f + timeProgress * 0.4f;
      }

      Debug.LogFormat("progress: {0}. server steps: {1}, timeProgress: {2}, asset bundles progress: {3}, needToDownloadAssetBundles: {4}", progress, serverFull, timeProgress, assetBundlesProgress, needToDownloadAssetBundles());
      UpdateProgressBar(Mathf.CeilToInt(progress * 100));
    }

    private void UpdateProgressBar(int newProgress, bool animate = true)
    {
      newProgress = Mathf.Min(newProgress, 100);
      if (newProgress > currentProgress || currentProgress == 0)
      {
        float newProgressFillAmount = newProgress / 100.0f;

        if (animate)
        {
          DOTween.To((value) => { progressBarText.text = $"{(int)value}%"; }, currentProgress, newProgress, 0.5f);
          progressBarFill.DOFillAmount(newProgressFillAmount, 0.5f);          
        }
        else
        {
          progressBarText.text = $"{newProgress}%";
          progressBarFill.fillAmount = newProgressFillAmount;
        }
        
        currentProgress = newProgress;
      }
    }

    private bool isServerBootComplete = false;
    private IEnumerator WaitForAssetBundles(int bootIndex)
    {
      float waitForAssetBundlesStartTime = Time.time;
      while (needToDownloadAssetBundles() && (Time.time - waitForAssetBundlesStartTime) < 10)
      {
        yield return new WaitForSeconds(0.1f);
      }
      assetBundlesProgressOverride = 1;
      CheckProgress();
      yield return new WaitForSeconds(0.5f);
      NextServerProcess(bootIndex);
    }

    private Button buttonContactSupport;
    private TMP_Text loadingText;
  }
}
