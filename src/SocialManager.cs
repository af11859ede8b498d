/*
 * Queues achievement progress and leaderboard scores for each player, sends them to Google Play
 * Game Services one request at a time, and keeps failed sends so they can be retried. Public calls
 * add updates to per-player dictionaries keyed by achievement or leaderboard ID, and a flush sends
 * the first sendable entry and sets an in-flight flag. The matching success or failure event
 * clears that flag and flushes again, so at most one achievement request and one score submission
 * are outstanding at any moment; leaderboard score fetches are queued and run one at a time in the
 * same way. On pause, quit or destroy, pending and failed updates are written to a cache file, and
 * they are read back on start and on resume, so they survive restarts. Updates made before sign-in
 * are stored under an empty player ID and handed to the real player once sign-in succeeds. Awake
 * can also start the Twitter and Facebook plugins, depending on two inspector flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

////////////////////////////////////////////
//  日本語
//  ソーシャルサービスマネージャー
////////////////////////////////////////////

/// <summary>
/// Social manager.
/// </summary>
[AddComponentMenu("Social/Manager")]
public class SocialManager : MonoBehaviour
{
    //////////////////////////////////////////////////////////////////////

    // Nested types

    private struct CacheHeader
    {
        /// <summary>
        /// Counts of the achievement and leaderboard records that follow the header in the cache
        /// file; ReadUpdateCache uses them as its loop bounds.
        /// </summary>
        private int m_numAchievementUpdates;
        private int m_numLeaderboardUpdates;

        public CacheHeader(int _numAchievementUpdates, int _numLeaderboardUpdates)
        {
            m_numAchievementUpdates = _numAchievementUpdates;
            m_numLeaderboardUpdates = _numLeaderboardUpdates;
        }

        /// <summary>
        /// The same method both writes and reads, depending on whether a WriteSerialiser or a
        /// ReadSerialiser is passed in; the fields go by ref so that a read can fill them. The
        /// order of the calls is the file layout, so it must match on save and load. The Sentinal
        /// result is what ReadUpdateCache treats as damage when it is false.
        /// </summary>
        public bool Serialise(ISerialiser _serialiser)
        {
            _serialiser.Serialise(ref m_numAchievementUpdates);
            _serialiser.Serialise(ref m_numLeaderboardUpdates);
            return _serialiser.Sentinal();
        }

        public int NumAchievementUpdates { get { return m_numAchievementUpdates; } }
        public int NumLeaderboardUpdates { get { return m_numLeaderboardUpdates; } }
    }

    /// <summary>
    /// One progress report for one player's achievement, in percent: ReportProgressInternal sends
    /// 100 or more as an unlock and 0 or less as a reveal. The default struct value is used to
    /// clear m_currentAchievementUpdate after each callback.
    /// </summary>
    private struct AchievementUpdate
    {
        private const string c_playerIDAttribute = "PlayerID";
        private const string c_achievementIDAttribute = "AchievementID";
        private const string c_percentAttribute = "Percent";

        private string m_playerID;
        private string m_achievementID;
        private float m_percentCompleted;

        public AchievementUpdate(string _playerID, string _achievementID, float _percentCompleted)
        {
            m_playerID = _playerID;
            m_achievementID = _achievementID;
            m_percentCompleted = _percentCompleted;
        }

        /// <summary>
        /// Field order (player ID, achievement ID, percent) is part of the cache format shared by
        /// SaveUpdateCache and ReadUpdateCache.
        /// </summary>
        public bool Serialise(ISerialiser _serialiser)
        {
            _serialiser.Serialise(ref m_playerID);
            _serialiser.Serialise(ref m_achievementID);
            _serialiser.Serialise(ref m_percentCompleted);
            return _serialiser.Sentinal();
        }

        public string PlayerID { get { return m_playerID; } }
        public string AchievementID { get { return m_achievementID; } }
        public float PercentCompleted { get { return m_percentCompleted; } }
    }

    /// <summary>
    /// One score for one player's leaderboard. It carries its own sort direction so that the merge
    /// in AddLeaderboardUpdate and AddFailedLeaderboardUpdate can keep the better of two scores
    /// without the LeaderboardInfo.
    /// </summary>
    private struct LeaderboardUpdate
    {
        private const string c_playerIDAttribute = "PlayerID";
        private const string c_leaderboardIDAttribute = "LeaderboardID";
        private const string c_scoreAttribute = "Score";
        private const string c_lowerIsBetterAttribute = "LowerIsBetter";

        private string m_playerID;
        private string m_leaderboardID;
        private long m_score;
        private bool m_lowerIsBetter;

        public LeaderboardUpdate(string _playerID, string _leaderboardID, long _score, bool _lowerIsBetter)
        {
            m_playerID = _playerID;
            m_leaderboardID = _leaderboardID;
            m_score = _score;
            m_lowerIsBetter = _lowerIsBetter;
        }

        /// <summary>
        /// Field order (player ID, leaderboard ID, score, direction) is part of the cache format;
        /// reordering it makes older cache files unreadable unless c_cacheVersion changes.
        /// </summary>
        public bool Serialise(ISerialiser _serialiser)
        {
            _serialiser.Serialise(ref m_playerID);
            _serialiser.Serialise(ref m_leaderboardID);
            _serialiser.Serialise(ref m_score);
            _serialiser.Serialise(ref m_lowerIsBetter);
            return _serialiser.Sentinal();
        }

        public string PlayerID { get { return m_playerID; } }
        public string LeaderboardID { get { return m_leaderboardID; } }
        public long Score { get { return m_score; } }
        public bool LowerIsBetter { get { return m_lowerIsBetter; } }
    }

    /// <summary>
    /// Highest percent the service has confirmed for one achievement. NaN means nothing is
    /// confirmed yet, and because any comparison with NaN is false, every check tests IsNaN before
    /// comparing percents.
    /// </summary>
    private class AchievementData
    {
        public float m_confirmedPercentCompleted = float.NaN;
    }

    /// <summary>
    /// On success the callback receives the fetched scores and true; on failure it receives null
    /// and false. In both cases it also gets the LeaderboardInfo of the request, so one handler can
    /// serve several leaderboards.
    /// </summary>
    public delegate void OnRetrieveScoresDelegate(List<object> _scores, LeaderboardInfo _leaderboardInfo, bool _success);

    /// <summary>
    /// One queued score fetch, holding the callback to run and the leaderboard to fetch; the fields
    /// are readonly once queued.
    /// </summary>
    private class RetrieveScoresData
    {
        public readonly OnRetrieveScoresDelegate m_onRetrieveScores;
        public readonly LeaderboardInfo m_leaderboardInfo;
        public readonly int m_start;
        public readonly int m_end;

        public RetrieveScoresData(OnRetrieveScoresDelegate _onRetrieveScores, LeaderboardInfo _leaderboardInfo, int _start, int _end)
        {
            m_onRetrieveScores = _onRetrieveScores;
            m_leaderboardInfo = _leaderboardInfo;
            m_start = _start;
            m_end = _end;
        }
    }

    /// <summary>
    /// All state for one player ID. The pending and failed dictionaries are keyed by achievement or
    /// leaderboard ID, so each holds at most one update per ID, and a later update is merged in by
    /// keeping the better value. m_currentAchievements holds confirmed progress only in memory: it
    /// is not cached, and DoShutdown clears it.
    /// </summary>
    private class PlayerData
    {
        public Dictionary<string, AchievementData> m_currentAchievements = new Dictionary<string, AchievementData>();
        public Dictionary<string, AchievementUpdate> m_pendingAchievements = new Dictionary<string, AchievementUpdate>();
        public Dictionary<string, LeaderboardUpdate> m_pendingLeaderboards = new Dictionary<string, LeaderboardUpdate>();
        public Dictionary<string, AchievementUpdate> m_failedAchievements = new Dictionary<string, AchievementUpdate>();
        public Dictionary<string, LeaderboardUpdate> m_failedLeaderboards = new Dictionary<string, LeaderboardUpdate>();
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  Twitter API宣言（アプリ側での編集禁止）
    //
    //  このアプリケーションのTwitter API Keyです。
    //  消費者情報と呼びます。
    //  このアプリケーションがTwitterと通信するために必要なキーになります。
    //  このキーはアプリケーション側で管理して下さい。
    //////////////////////////////////////////////////////////////////////
    public const string s_twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
    public const string s_twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  Facebook API宣言（アプリ側での編集禁止）
    //
    //  このアプリケーションのFacebook API Keyです。
    //  このアプリケーションがFacebookと通信するために必要なキーになります。
    //  このキーはアプリケーション側で管理して下さい。
    //////////////////////////////////////////////////////////////////////
    public const string s_facebookAppID = "YOUR_FACEBOOK_APP_ID";
    public const string s_facebookAppSecret = "YOUR_FACEBOOK_APP_SECRET";

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャル定数　ここから
    //////////////////////////////////////////////////////////////////////
    private const string c_updateCacheFilename = "Social.cache";
    private const string c_rootTag = "SocialCache";
    private const string c_achievementUpdateTag = "AchievementUpdate";
    private const string c_leaderboardUpdateTag = "LeaderboardUpdate";

    /// <summary>
    /// Written first in the cache file. A file with any other version is ignored on load, so
    /// raising this number discards every older cache after a format change.
    /// </summary>
    private const int c_cacheVersion = 1;

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャル変数　ここから
    //////////////////////////////////////////////////////////////////////
    private Dictionary<string, PlayerData> m_playerData = new Dictionary<string, PlayerData>();
    /// <summary>
    /// The update currently in flight. These are meaningful only while the matching m_isUpdating
    /// flag is true, and the callbacks reset them to the default value.
    /// </summary>
    private AchievementUpdate m_currentAchievementUpdate;
    private LeaderboardUpdate m_currentLeaderboardUpdate;

    /// <summary>
    /// Score fetches wait here; the one being fetched sits in m_currentRetrieveScores, which is
    /// null when no fetch is running.
    /// </summary>
    private QueueList<RetrieveScoresData> m_retrieveScoresQueue = new QueueList<RetrieveScoresData>();
    private RetrieveScoresData m_currentRetrieveScores;

    /// <summary>
    /// Each flag allows only one outstanding request of its kind: the flush methods do nothing
    /// while it is set, and the success and failure handlers clear it.
    /// </summary>
    private bool m_isUpdatingAchievement;
    private bool m_isUpdatingLeaderboard;
    /// <summary>
    /// Set on sign-in success and cleared on sign-out. Leaderboard flushes and score fetches
    /// require it; achievement flushes only require IsPlayerAuthenticated.
    /// </summary>
    private bool m_authenticationDone;
    /// <summary>
    /// True from a cache load until the next save, so DoShutdown writes the cache once even when
    /// OnApplicationQuit and OnDestroy both call it.
    /// </summary>
    private bool m_saveCache;

    /// <summary>
    /// Non-null exactly when a player is signed in; PlayerID, PlayerAlias and IsPlayerAuthenticated
    /// all read from it.
    /// </summary>
    private GPGPlayerInfo m_gpgPlayerInfo;
    private bool m_isGPGSSupported;
    private bool m_allowAuthenticationRetry;
    /// <summary>
    /// Stops GoogleAuthenticate from starting a second sign-in while one is running; the sign-in
    /// success and failure handlers clear it.
    /// </summary>
    private bool m_isAuthenticating;

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャル変数   遷移管理  SNSの初期化
    //////////////////////////////////////////////////////////////////////
    public bool m_initialiseTwitter = false;
    public bool m_initialiseFacebook = false;

    /// <summary>
    /// Static, so these flags are shared by every instance and outlive this component.
    /// </summary>
    private static bool s_isTwitterInitialised = false;
    private static bool s_isFacebookInitialised = false;

    // Twitter
    public static bool IsTwitterInitialised
    {
        get
        {
            return s_isTwitterInitialised;
        }
    }

    public static bool IsFacebookInitialised
    {
        get
        {
            return s_isFacebookInitialised;
        }
    }

    /// <summary>
    /// The handler removes itself before setting the flag, so it runs once and the static event
    /// does not keep a reference to it.
    /// </summary>
    private static void OnTwitterInitializedEvent()
    {
        TwitterAndroidManager.twitterInitializedEvent -= OnTwitterInitializedEvent;
        s_isTwitterInitialised = true;
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャルマネージャー内部処理
    //////////////////////////////////////////////////////////////////////

    // Unity callbacks
    private void Awake()
    {
        // Play Services availability is read once here; IsGoogleGameServicesSupported and
        // IsSupported derive from it, so when it is false no events are subscribed and every
        // public call returns false.
        m_isGPGSSupported = AndroidUtils.IsGooglePlayServicesAvailable;

        if (IsGoogleGameServicesSupported)
        {
            // These subscriptions are removed in OnDestroy under the same condition, and
            // m_isGPGSSupported is set only here, so subscribe and unsubscribe always match.
            GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
            GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
            GPGManager.licenseCheckFailedEvent += OnLicenseCheckFailed;
            GPGManager.userSignedOutEvent += OnUserSignedOut;
            GPGManager.unlockAchievementFailedEvent += OnUnlockAchievementFailed;
            GPGManager.unlockAchievementSucceededEvent += OnUnlockAchievementSucceeded;
            GPGManager.revealAchievementFailedEvent += OnRevealAchievementFailed;
            GPGManager.revealAchievementSucceededEvent += OnRevealAchievementSucceeded;
            GPGManager.submitScoreFailedEvent += OnSubmitScoreFailed;
            GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceeded;
            GPGManager.loadScoresFailedEvent += OnLoadScoresFailed;
            GPGManager.loadScoresSucceededEvent += OnLoadScoresSucceeded;
        }

        // Twitter
        if (m_initialiseTwitter)
        {
            // The plugin's manager component is placed on a new GameObject, and the initialised
            // handler is attached before init is called so that the event is not missed.
            GameObject obj = new GameObject();
            obj.AddComponent<TwitterAndroidManager>();
            TwitterAndroidManager.twitterInitializedEvent += OnTwitterInitializedEvent;
            TwitterAndroid.init(s_twitterConsumerKey, s_twitterConsumerSecret);
        }

        // Facebook
        if (m_initialiseFacebook)
        {
            GameObject obj = new GameObject();
            obj.AddComponent<FacebookManager>();
            // Unlike Twitter, Facebook is marked initialised straight after init, without waiting
            // for any event.
            FacebookAndroid.init(s_facebookAppID);

            s_isFacebookInitialised = true;
        }
    }

    private void Start()
    {
        DoStartup();
    }

    /// <summary>
    /// The cache is loaded before sign-in starts, so updates left over from an earlier session are
    /// queued and will be flushed when OnAuthenticationSucceeded runs. Setting m_saveCache means
    /// the next DoShutdown writes them back if they are still unsent.
    /// </summary>
    private void DoStartup()
    {
        if(IsSupported)
        {
            LoadUpdateCache();
            m_saveCache = true;

            if (!IsPlayerAuthenticated)
            {
                m_authenticationDone = false;
                m_allowAuthenticationRetry = true;
                // Marking a sign-in as running here makes AuthenticatePlayer do nothing until the
                // init call below reports success or failure.
                m_isAuthenticating = true;

                // Cloud save
                GPCloudStore.Startup();

                //GPG init
                PlayGameServices.init("YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", true, true, true);
                // The achievement and welcome-back toasts are both placed at the top of the
                // screen, with the same value of 50 passed for each.
                PlayGameServices.setAchievementToastSettings(GPGToastPlacement.Top, 50);
                PlayGameServices.setWelcomeBackToastSettings(GPGToastPlacement.Top, 50);
            }
        }
    }

    /// <summary>
    /// CancelCallbacks runs first, so that anything still in flight is moved into the failed lists
    /// and is included in the saved cache.
    /// </summary>
    private void DoShutdown()
    {
        if(IsSupported)
        {
            CancelCallbacks();

            // The cache is saved and the player data cleared only once per startup or resume, when
            // m_saveCache is set again.
            if(m_saveCache)
            {
                SaveUpdateCache();
                m_playerData.Clear();
                m_saveCache = false;
            }
        }
    }
    
    /// <summary>
    /// DoShutdown runs before the events are detached, because CancelCallbacks goes through the
    /// same failure handlers the events use.
    /// </summary>
    private void OnDestroy()
    {
        DoShutdown();

        if (IsGoogleGameServicesSupported)
        {
            GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
            GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
            GPGManager.licenseCheckFailedEvent -= OnLicenseCheckFailed;
            GPGManager.userSignedOutEvent -= OnUserSignedOut;
            GPGManager.unlockAchievementFailedEvent -= OnUnlockAchievementFailed;
            GPGManager.unlockAchievementSucceededEvent -= OnUnlockAchievementSucceeded;
            GPGManager.revealAchievementFailedEvent -= OnRevealAchievementFailed;
            GPGManager.revealAchievementSucceededEvent -= OnRevealAchievementSucceeded;
            GPGManager.submitScoreFailedEvent -= OnSubmitScoreFailed;
            GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceeded;
            GPGManager.loadScoresFailedEvent -= OnLoadScoresFailed;
            GPGManager.loadScoresSucceededEvent -= OnLoadScoresSucceeded;
        }

        GPCloudStore.Shutdown();
    }

    /// <summary>
    /// Unity calls this before OnDestroy on quit; OnDestroy then finds m_saveCache false and does
    /// not write the cache a second time.
    /// </summary>
    private void OnApplicationQuit()
    {
        DoShutdown();
    }
    
    /// <summary>
    /// Pausing saves the cache and clears the player data, as a shutdown does. Resuming reads the
    /// cache back and tries to send everything, which only goes ahead if a player is still signed
    /// in.
    /// </summary>
    private IEnumerator OnApplicationPause(bool _pause)
    {
        if(_pause)
        {
            DoShutdown();
        }
        else
        {
            // The player data was cleared when the app paused, so the queued updates come back
            // only from the file written then.
            LoadUpdateCache();
            m_saveCache = true;
            FlushUpdates();

            // Wait until the app has restored
            yield return null;

            // The cloud store is refreshed one frame after resuming rather than at once.
            GPCloudStore.Refresh();
        }
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャルAPI　宣言
    //////////////////////////////////////////////////////////////////////

    // API
    public void AuthenticatePlayer()
    {
        // Does nothing when a player is already signed in. GoogleAuthenticate also does nothing
        // while a sign-in is already running, including the one started in DoStartup.
        if (IsGoogleGameServicesSupported && !IsPlayerAuthenticated)
        {
            GoogleAuthenticate();
            return;
        }
    }

    /// <summary>
    /// A 0 percent update, which ReportProgressInternal sends as a reveal.
    /// </summary>
    public bool UncoverAchievement(AchievementInfo _achievementInfo, bool _flush = true)
    {
        return UpdateAchievement(_achievementInfo, 0.0f, _flush);
    }

    /// <summary>
    /// A 100 percent update, which ReportProgressInternal sends as an unlock.
    /// </summary>
    public bool UnlockAchievement(AchievementInfo _achievementInfo, bool _flush = true)
    {
        return UpdateAchievement(_achievementInfo, 100.0f, _flush);
    }

    /// <summary>
    /// True means the update was queued, not that it was sent. It is filed under the current
    /// PlayerID, which is empty before sign-in; for example, UnlockAchievement called offline is
    /// stored under the empty ID and sent after sign-in, when ClaimUpdatesWithNoPlayerID moves it
    /// to the player. A percent strictly between 0 and 100 is accepted here but dropped with a
    /// warning when it is sent.
    /// </summary>
    public bool UpdateAchievement(AchievementInfo _achievementInfo, float _percentCompleted, bool _flush = true)
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        // An empty ID marks an achievement that has no service entry; it is refused rather than
        // queued.
        if (_achievementInfo.ID.Length == 0)
        {
            Debug.Log("Social: Achievement not supported");
            return false;
        }

        AddAchievementUpdate(new AchievementUpdate(PlayerID, _achievementInfo.ID, _percentCompleted));

        if (_flush)
        {
            FlushAchievements(true);
        }

        return true;
    }

    public bool UpdateScore(LeaderboardInfo _leaderboardInfo, long _score, bool _flush = true)
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (_leaderboardInfo.ID.Length == 0)
        {
            Debug.Log("Social: Leaderboard not supported");
            return false;
        }

        // LowerIsBetter is taken from the sort order (LowToHigh) so that later merges keep the
        // lower score for this leaderboard.
        AddLeaderboardUpdate(new LeaderboardUpdate(PlayerID, _leaderboardInfo.ID, _score, _leaderboardInfo.m_sortOrder == LeaderboardInfo.SortOrder.LowToHigh));

        if (_flush)
        {
            FlushLeaderboards(true);
        }

        return true;
    }

    /// <summary>
    /// The request is always queued first. It starts at once only if a player is signed in and no
    /// other fetch is running; otherwise it waits for sign-in or for the current fetch to finish. A
    /// null callback is allowed.
    /// </summary>
    public bool RetreiveScores(OnRetrieveScoresDelegate _onRetrieveScores, LeaderboardInfo _leaderboardInfo, int _start, int _end)
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (_leaderboardInfo.ID.Length == 0)
        {
            Debug.Log("Social: Leaderboard not supported");
            return false;
        }

        RetrieveScoresData retrieveScores = new RetrieveScoresData(_onRetrieveScores, _leaderboardInfo, _start, _end);
        m_retrieveScoresQueue.Enqueue(retrieveScores);

        FlushRetrieveScores();

        return true;
    }

    /// <summary>
    /// Opens the service's own achievements screen, which needs a signed-in player.
    /// </summary>
    public bool ShowAchievements()
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (!IsPlayerAuthenticated)
        {
            Debug.Log("Social: Player not authenticated");
            return false;
        }

        PlayGameServices.showAchievements();
        return true;
    }

    public bool ShowLeaderboard(LeaderboardInfo _leaderboardInfo)
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (!IsPlayerAuthenticated)
        {
            Debug.Log("Social: Player not authenticated");
            return false;
        }

        if (_leaderboardInfo.ID.Length == 0)
        {
            Debug.Log("Social: Leaderboard not supported");
            return false;
        }

        // The single-leaderboard screen always opens with the all-time scope.
        PlayGameServices.showLeaderboard(_leaderboardInfo.ID, GPGLeaderboardTimeScope.AllTime);
        return true;
    }

    public bool ShowLeaderboards()
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (!IsPlayerAuthenticated)
        {
            Debug.Log("Social: Player not authenticated");
            return false;
        }

        PlayGameServices.showLeaderboards();
        return true;
    }

    /// <summary>
    /// Both flushes include the failed lists. A category with a request already in flight is
    /// skipped here and continues from that request's callback.
    /// </summary>
    public bool FlushUpdates()
    {
        if(!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        FlushAchievements(true);
        FlushLeaderboards(true);
        return true;
    }

    /// <summary>
    /// IsGameCenterSupported is false here, so the first check logs and returns false; every path
    /// in this method returns false.
    /// </summary>
    public bool ResetAllAchievements()
    {
        if (!IsGameCenterSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (!AchievementsLoaded)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// True only while a score for this leaderboard's ID is actually being submitted; a score that
    /// is queued but not yet sent gives false.
    /// </summary>
    public bool IsUpdating(LeaderboardInfo _leaderboardInfo)
    {
        if (!IsSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (_leaderboardInfo.ID.Length == 0)
        {
            Debug.Log("Social: Leaderboard not supported");
            return false;
        }

        if (!m_isUpdatingLeaderboard)
        {
            return false;
        }

        return m_currentLeaderboardUpdate.LeaderboardID == _leaderboardInfo.ID;
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャルAPI　ソーシャルサービスで利用可能か
    //////////////////////////////////////////////////////////////////////

    public bool IsGameCenterSupported
    {
        get
        {
            return false;
        }
    }

    public bool IsAmazonGameCircleSupported
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Fixed for the life of the component by Awake.
    /// </summary>
    public bool IsGoogleGameServicesSupported
    {
        get
        {
            return m_isGPGSSupported;
        }
    }

    /// <summary>
    /// The other two services report false, so this is the same as Play Services availability.
    /// </summary>
    public bool IsSupported
    {
        get
        {
            return IsGameCenterSupported || IsAmazonGameCircleSupported || IsGoogleGameServicesSupported;
        }
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャルAPI　チャレンジ済みか
    //////////////////////////////////////////////////////////////////////

    public bool ShowChallenges()
    {
        if (!IsGameCenterSupported)
        {
            Debug.Log("Social: Not supported");
            return false;
        }

        if (!IsPlayerAuthenticated)
        {
            Debug.Log("Social: Player not authenticated");
            return false;
        }

        return false;
    }

    public bool AreChallengesSupported
    {
        get
        {
            return false;
        }
    }

    //////////////////////////////////////////////////////////////////////
    //  日本語
    //  ソーシャルAPI　認証後か。
    //////////////////////////////////////////////////////////////////////
    public bool IsPlayerAuthenticated
    {
        get
        {
            // Set by a successful sign-in and cleared by a failed sign-in or a sign-out.
            return m_gpgPlayerInfo != null;
        }
    }

    //////////////////////////////////////////////////////////////////////
    //  ソーシャルマネージャー内部処理
    //////////////////////////////////////////////////////////////////////
    private bool AchievementsLoaded
    {
        // Always true, so the AchievementsLoaded test in FlushAchievements never blocks.
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Empty while signed out. Updates made then are keyed under the empty string, and
    /// ClaimUpdatesWithNoPlayerID later moves them to the signed-in player.
    /// </summary>
    public string PlayerID
    {
        get
        {
            if (IsPlayerAuthenticated)
            {
                return m_gpgPlayerInfo.playerId;
            }

            return string.Empty;
        }
    }

    public string PlayerAlias
    {
        get
        {
            if (IsPlayerAuthenticated)
            {
                return m_gpgPlayerInfo.name;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Only the current player's updates are flushed; other players' entries wait until that player
    /// signs in. Each entry is removed and passed to ReportProgressInternal until one is really
    /// sent, and then the method stops and the callback flushes again. An entry that is not sent
    /// (already confirmed at that percent or higher, or a mid-range percent) is dropped. Example:
    /// pending {A: 100, B: 0} with B confirmed at 0: B is dropped because 0 &gt; 0 is false, A is
    /// sent, and the loop returns.
    /// </summary>
    private void FlushAchievements(bool _includeFailed)
    {
        if(AchievementsLoaded && !m_isUpdatingAchievement && IsPlayerAuthenticated)
        {
            PlayerData playerData = null;

            if(!m_playerData.TryGetValue(PlayerID, out playerData))
            {
                return;
            }

            while(playerData.m_pendingAchievements.Count > 0)
            {
                // A new enumerator is taken on each pass because Remove changes the dictionary,
                // which would invalidate an enumerator kept across passes; the loop only needs
                // whichever entry comes first.
                Dictionary<string, AchievementUpdate>.Enumerator reportEnumerator = playerData.m_pendingAchievements.GetEnumerator();
                reportEnumerator.MoveNext();

                string key = reportEnumerator.Current.Key;
                AchievementUpdate achievementUpdate = reportEnumerator.Current.Value;
                // The entry leaves the pending list before it is sent. From then on the callbacks
                // decide its fate: success records it as confirmed, and failure puts it into the
                // failed list.
                playerData.m_pendingAchievements.Remove(key);

                if(ReportProgressInternal(achievementUpdate))
                {
                    return;
                }
            }

            if(_includeFailed)
            {
                while(playerData.m_failedAchievements.Count > 0)
                {
                    Dictionary<string, AchievementUpdate>.Enumerator reportEnumerator = playerData.m_failedAchievements.GetEnumerator();
                    reportEnumerator.MoveNext();

                    string key = reportEnumerator.Current.Key;
                    AchievementUpdate achievementUpdate = reportEnumerator.Current.Value;
                    playerData.m_failedAchievements.Remove(key);

                    if(ReportProgressInternal(achievementUpdate))
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as FlushAchievements, but ReportScoreInternal always sends and returns true, so
    /// each call submits at most one score and then waits for its callback. This flush also
    /// requires m_authenticationDone.
    /// </summary>
    private void FlushLeaderboards(bool _includeFailed)
    {
        if(m_authenticationDone && !m_isUpdatingLeaderboard && IsPlayerAuthenticated)
        {
            PlayerData playerData = null;

            if(!m_playerData.TryGetValue(PlayerID, out playerData))
            {
                return;
            }

            while(playerData.m_pendingLeaderboards.Count > 0)
            {
                Dictionary<string, LeaderboardUpdate>.Enumerator reportEnumerator = playerData.m_pendingLeaderboards.GetEnumerator();
                reportEnumerator.MoveNext();

                string key = reportEnumerator.Current.Key;
                LeaderboardUpdate leaderboardUpdate = reportEnumerator.Current.Value;
                playerData.m_pendingLeaderboards.Remove(key);

                if(ReportScoreInternal(leaderboardUpdate))
                {
                    return;
                }
            }

            if(_includeFailed)
            {
                while(playerData.m_failedLeaderboards.Count > 0)
                {
                    Dictionary<string, LeaderboardUpdate>.Enumerator reportEnumerator = playerData.m_failedLeaderboards.GetEnumerator();
                    reportEnumerator.MoveNext();

                    string key = reportEnumerator.Current.Key;
                    LeaderboardUpdate leaderboardUpdate = reportEnumerator.Current.Value;
                    playerData.m_failedLeaderboards.Remove(key);

                    if(ReportScoreInternal(leaderboardUpdate))
                    {
                        return;
                    }
                }
            }
        }
    }

    private void FlushRetrieveScores()
    {
        // Score lists are fetched one at a time in FIFO order. Requests made before sign-in stay
        // queued until sign-in succeeds.
        if(m_authenticationDone && m_currentRetrieveScores == null && IsPlayerAuthenticated && m_retrieveScoresQueue.Count > 0)
        {
            RetrieveScoresData data = m_retrieveScoresQueue.Dequeue();
            RetrieveScoresInternal(data);
        }
    }

    /// <summary>
    /// Events that arrive with nothing in flight, or for a different achievement ID, are logged and
    /// ignored. A matching event raises the confirmed percent (never lowers it), clears the
    /// in-flight state, and flushes again, including failed updates. Example: a confirmed reveal at
    /// 0 followed by a confirmed unlock gives 100, and a later 0 update is then skipped because 0
    /// &gt; 100 is false.
    /// </summary>
    private void OnAchievementUpdated(string _id)
    {
        if(!m_isUpdatingAchievement)
        {
            Debug.Log("Social: Ignored OnReportAchievement");
            return;
        }

        if(_id != m_currentAchievementUpdate.AchievementID)
        {
            Debug.Log("Social: Unexpected achievement report");
            return;
        }

        PlayerData playerData = EnsurePlayerData(m_currentAchievementUpdate.PlayerID);
        // The indexer cannot miss here, because ReportProgressInternal creates the AchievementData
        // entry before sending any request.
        AchievementData achievementData = playerData.m_currentAchievements[_id];

        if(float.IsNaN(achievementData.m_confirmedPercentCompleted) || m_currentAchievementUpdate.PercentCompleted > achievementData.m_confirmedPercentCompleted)
        {
            Debug.Log(string.Format("Social: Confirmed percent completed {0} ({1})", m_currentAchievementUpdate.PercentCompleted, m_currentAchievementUpdate.AchievementID));
            achievementData.m_confirmedPercentCompleted = m_currentAchievementUpdate.PercentCompleted;
        }

        m_isUpdatingAchievement = false;
        m_currentAchievementUpdate = new AchievementUpdate();

        FlushAchievements(true);
    }

    /// <summary>
    /// There is no ID check: whatever update is in flight is treated as failed. CancelCallbacks
    /// relies on this when it passes a placeholder ID.
    /// </summary>
    private void OnAchievementUpdateFailed()
    {
        if(!m_isUpdatingAchievement)
        {
            Debug.Log("Social: Ignored OnReportAchievementFailed");
            return;
        }

        Debug.Log(string.Format("Social: Failed achievement update ({0})", m_currentAchievementUpdate.AchievementID));

        // The failed list keeps the higher percent when the same achievement fails more than once.
        AddFailedAchievementUpdate(m_currentAchievementUpdate);
        m_isUpdatingAchievement = false;
        m_currentAchievementUpdate = new AchievementUpdate();
        // Passing false moves on to the remaining pending updates without retrying the failed set,
        // where the update that failed waits for a later flush.
        FlushAchievements(false);
    }

    /// <summary>
    /// Unlike achievements, no confirmed score is kept, so every later score for the leaderboard is
    /// submitted again.
    /// </summary>
    private void OnScoreUpdated(string _id)
    {
        if(!m_isUpdatingLeaderboard)
        {
            Debug.Log("Social: Ignored OnReportScore");
            return;
        }

        if(_id != m_currentLeaderboardUpdate.LeaderboardID)
        {
            Debug.Log("Social: Unexpected leaderboard report");
            return;
        }

        Debug.Log(string.Format("Social: Confirmed leaderboard score update {0} ({1})", m_currentLeaderboardUpdate.Score, m_currentLeaderboardUpdate.LeaderboardID));

        m_isUpdatingLeaderboard = false;
        m_currentLeaderboardUpdate = new LeaderboardUpdate();
        FlushLeaderboards(true);
    }

    private void OnScoreUpdateFailed()
    {
        if(!m_isUpdatingLeaderboard)
        {
            Debug.Log("Social: Ignored OnReportScoreFailed");
            return;
        }

        Debug.Log(string.Format("Social: Failed leaderboard update ({0})", m_currentLeaderboardUpdate.LeaderboardID));

        // The failed list keeps the better score, using the update's own LowerIsBetter, when the
        // same leaderboard fails more than once.
        AddFailedLeaderboardUpdate(m_currentLeaderboardUpdate);
        m_isUpdatingLeaderboard = false;
        m_currentLeaderboardUpdate = new LeaderboardUpdate();
        // As with achievements, false keeps one failure from at once starting another failed
        // retry, and the failed update is kept for a later flush.
        FlushLeaderboards(false);
    }

    /// <summary>
    /// The callback runs while m_currentRetrieveScores is still set, so a RetreiveScores call made
    /// inside the callback only queues its request. The next request then starts once the current
    /// one is cleared below.
    /// </summary>
    private void OnRetrievedScores(List<object> _scores)
    {
        if(m_currentRetrieveScores == null)
        {
            Debug.Log("Social: Ignored OnRetrieveScores");
            return;
        }

        Debug.Log(string.Format("Social: Retrieved scores ({0})", m_currentRetrieveScores.m_leaderboardInfo.ID));

        if(m_currentRetrieveScores.m_onRetrieveScores != null)
        {
            m_currentRetrieveScores.m_onRetrieveScores(_scores, m_currentRetrieveScores.m_leaderboardInfo, true);
        }

        m_currentRetrieveScores = null;
        FlushRetrieveScores();
    }

    /// <summary>
    /// The callback receives null and false, and then the queue moves on to the next request, so
    /// one failure does not stall the requests behind it.
    /// </summary>
    private void OnRetrieveScoresFailed()
    {
        if(m_currentRetrieveScores == null)
        {
            Debug.Log("Social: Ignored OnRetrieveScoresFailed");
            return;
        }

        Debug.Log(string.Format("Social: Failed to retrieve scores ({0})", m_currentRetrieveScores.m_leaderboardInfo.ID));

        if(m_currentRetrieveScores.m_onRetrieveScores != null)
        {
            m_currentRetrieveScores.m_onRetrieveScores(null, m_currentRetrieveScores.m_leaderboardInfo, false);
        }

        m_currentRetrieveScores = null;
        FlushRetrieveScores();
    }

    /// <summary>
    /// The guard stops a second authenticate call while one is pending; the flag is cleared by the
    /// sign-in success and failure handlers.
    /// </summary>
    private void GoogleAuthenticate()
    {
        if (!m_isAuthenticating)
        {
            m_isAuthenticating = true;
            PlayGameServices.authenticate();
        }
    }

    /// <summary>
    /// A repeat sign-in by the same player only refreshes the stored info. A first sign-in (stored
    /// info is null) or a change of player claims the updates made without a player ID and restarts
    /// all three queues.
    /// </summary>
    private void OnAuthenticationSucceeded(string _param)
    {
        Debug.Log("OnAuthenticationSucceeded: " + _param, this);
        m_authenticationDone = true;

        // Local user info.
        // Cached for the whole session so you shouldn't need to call this more than once.
        // The local player with will have access to more properties than other players.
        // Note: You can only retrieve all the info if the player has authorized the additional scopes.
        GPGPlayerInfo gpgPlayerInfo = PlayGameServices.getLocalPlayerInfo();

        if (m_gpgPlayerInfo != null && gpgPlayerInfo.playerId == m_gpgPlayerInfo.playerId)
        {
            // Same player as before, just re-authenticated
            m_gpgPlayerInfo = gpgPlayerInfo;
        }
        else
        {
            // New player
            m_gpgPlayerInfo = gpgPlayerInfo;
            // The claim has to come before the flushes, so that updates made before sign-in are
            // sent in the same pass.
            ClaimUpdatesWithNoPlayerID();
            FlushAchievements(true);
            FlushLeaderboards(true);
            FlushRetrieveScores();
        }

        m_isAuthenticating = false;
    }

    /// <summary>
    /// Clearing the player info makes IsPlayerAuthenticated false, so flushes stop;
    /// m_authenticationDone keeps its previous value.
    /// </summary>
    private void OnAuthenticationFailed(string _error)
    {
        Debug.Log("OnAuthenticationFailed: " + _error, this);
        m_gpgPlayerInfo = null;
        m_isAuthenticating = false;
    }

    private void OnLicenseCheckFailed()
    {
        Debug.Log("OnLicenseCheckFailed", this);
    }

    /// <summary>
    /// Queued updates are kept. They are written out at the next shutdown and sent when that player
    /// signs in again.
    /// </summary>
    private void OnUserSignedOut()
    {
        Debug.Log("OnUserSignedOut", this);
        m_authenticationDone = false;
        m_gpgPlayerInfo = null;
    }

    private void OnUnlockAchievementFailed(string _achievementId, string _error)
    {
        Debug.Log("OnUnlockAchievementFailed. achievementId: " + _achievementId + ", error: " + _error, this);
        OnAchievementUpdateFailed();
    }

    /// <summary>
    /// Unlock and reveal results go to the same handlers; newlyUnlocked is only logged.
    /// </summary>
    private void OnUnlockAchievementSucceeded(string _achievementId, bool _newlyUnlocked)
    {
        Debug.Log("OnUnlockAchievementSucceeded. achievementId: " + _achievementId + ", newlyUnlocked: " + _newlyUnlocked, this);
        OnAchievementUpdated(_achievementId);
    }

    private void OnRevealAchievementFailed(string _achievementId, string _error)
    {
        Debug.Log("OnRevealAchievementFailed. achievementId: " + _achievementId + ", error: " + _error, this);
        OnAchievementUpdateFailed();
    }

    private void OnRevealAchievementSucceeded(string _achievementId)
    {
        Debug.Log("OnRevealAchievementSucceeded: " + _achievementId, this);
        OnAchievementUpdated(_achievementId);
    }

    private void OnSubmitScoreFailed(string _leaderboardId, string _error)
    {
        Debug.Log("OnSubmitScoreFailed. leaderboardId: " + _leaderboardId + ", error: " + _error, this);
        OnScoreUpdateFailed();
    }

    /// <summary>
    /// The score report dictionary is only logged by name; the confirmation uses just the
    /// leaderboard ID.
    /// </summary>
    private void OnSubmitScoreSucceeded(string _leaderboardId, Dictionary<string, object> _scoreReport)
    {
        Debug.Log("OnSubmitScoreSucceeded", this);
        OnScoreUpdated(_leaderboardId);
    }

    private void OnLoadScoresFailed(string _leaderboardId, string _error)
    {
        Debug.Log("OnLoadScoresFailed. leaderboardId: " + _leaderboardId + ", error: " + _error, this);
        OnRetrieveScoresFailed();
    }

    /// <summary>
    /// The plugin's score list is passed on as a list of objects, which is the type the retrieval
    /// callback uses.
    /// </summary>
    private void OnLoadScoresSucceeded(List<GPGScore> _scores)
    {
        Debug.Log("OnLoadScoresSucceeded", this);
        OnRetrievedScores(ArrayUtils.ToObjectList(_scores));
    }

    /// <summary>
    /// Returns true only when a request was sent and is now in flight; false tells
    /// FlushAchievements to drop this entry and try the next one. The AchievementData is created
    /// with NaN on first use, which lets the first update for an achievement always pass the
    /// comparison. Example: confirmed 100 and update 100 gives false, so nothing is sent.
    /// </summary>
    private bool ReportProgressInternal(AchievementUpdate _achievementUpdate)
    {
        PlayerData playerData = EnsurePlayerData(_achievementUpdate.PlayerID);
        
        AchievementData achievementData = null;

        if(playerData.m_currentAchievements.ContainsKey(_achievementUpdate.AchievementID))
        {
            achievementData = playerData.m_currentAchievements[_achievementUpdate.AchievementID];
        }
        else
        {
            achievementData = new AchievementData();
            playerData.m_currentAchievements[_achievementUpdate.AchievementID] = achievementData;
        }

        if(float.IsNaN(achievementData.m_confirmedPercentCompleted) || _achievementUpdate.PercentCompleted > achievementData.m_confirmedPercentCompleted)
        {
            m_isUpdatingAchievement = true;
            m_currentAchievementUpdate = _achievementUpdate;

            // A full unlock is sent to the service and 0 reveals the achievement. A value between 0
            // and 100 logs a warning and is not sent, so nothing is left in flight.
            if(_achievementUpdate.PercentCompleted >= 100.0f)
            {
                PlayGameServices.unlockAchievement(_achievementUpdate.AchievementID, true);
            }
            else if(_achievementUpdate.PercentCompleted > 0.0f)
            {
                Debug.LogWarning("Unsupported achievement type", this);
                // The flag set above is cleared again, so the flush loop can go on to the next
                // entry instead of waiting for a callback that will never come.
                m_isUpdatingAchievement = false;
                return false;
            }
            else
            {
                PlayGameServices.revealAchievement(_achievementUpdate.AchievementID);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Scores are not compared with anything already submitted, and this always returns true, so
    /// FlushLeaderboards sends exactly one score per call.
    /// </summary>
    private bool ReportScoreInternal(LeaderboardUpdate _leaderboardUpdate)
    {
        // The in-flight state is set before submitScore, as in RetrieveScoresInternal, so a
        // callback raised during the call matches this update.
        m_currentLeaderboardUpdate = _leaderboardUpdate;
        m_isUpdatingLeaderboard = true;
        PlayGameServices.submitScore(_leaderboardUpdate.LeaderboardID, _leaderboardUpdate.Score);

        return true;
    }

    private void RetrieveScoresInternal(RetrieveScoresData _data)
    {
        // The current request is set before the load call, so a success or failure callback
        // raised during that call finds it.
        m_currentRetrieveScores = _data;
        PlayGameServices.loadScoresForLeaderboard(_data.m_leaderboardInfo.ID, GPGLeaderboardTimeScope.AllTime, false, false);
    }

    /// <summary>
    /// Merges into the pending list by keeping the higher percent; an equal or lower value is
    /// discarded. Example: pending 0, add 100, and 100 replaces it; adding 0 afterwards leaves 100.
    /// </summary>
    private void AddAchievementUpdate(AchievementUpdate _achievementUpdate)
    {
        PlayerData playerData = EnsurePlayerData(_achievementUpdate.PlayerID);

        if(playerData.m_pendingAchievements.ContainsKey(_achievementUpdate.AchievementID))
        {
            AchievementUpdate entry = playerData.m_pendingAchievements[_achievementUpdate.AchievementID];

            if(_achievementUpdate.PercentCompleted > entry.PercentCompleted)
            {
                playerData.m_pendingAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
            }
        }
        else
        {
            playerData.m_pendingAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
        }
    }

    /// <summary>
    /// The failed list is separate from the pending list, so one achievement can sit in both at
    /// once. FlushAchievements sends the pending entry first and the failed one afterwards.
    /// </summary>
    private void AddFailedAchievementUpdate(AchievementUpdate _achievementUpdate)
    {
        PlayerData playerData = EnsurePlayerData(_achievementUpdate.PlayerID);

        if(playerData.m_failedAchievements.ContainsKey(_achievementUpdate.AchievementID))
        {
            AchievementUpdate entry = playerData.m_failedAchievements[_achievementUpdate.AchievementID];

            if(_achievementUpdate.PercentCompleted > entry.PercentCompleted)
            {
                playerData.m_failedAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
            }
        }
        else
        {
            playerData.m_failedAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
        }
    }

    /// <summary>
    /// Keeps the better score, judged by the new update's LowerIsBetter, and keeps the existing
    /// entry on a tie. Example: with lower-is-better and 120 pending, adding 95 replaces it and
    /// adding 130 is ignored.
    /// </summary>
    private void AddLeaderboardUpdate(LeaderboardUpdate _leaderboardUpdate)
    {
        PlayerData playerData = EnsurePlayerData(_leaderboardUpdate.PlayerID);

        if(playerData.m_pendingLeaderboards.ContainsKey(_leaderboardUpdate.LeaderboardID))
        {
            LeaderboardUpdate entry = playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID];

            if((_leaderboardUpdate.LowerIsBetter && _leaderboardUpdate.Score < entry.Score) || (!_leaderboardUpdate.LowerIsBetter && _leaderboardUpdate.Score > entry.Score))
            {
                playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
            }
        }
        else
        {
            playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
        }
    }

    /// <summary>
    /// The same merge as AddLeaderboardUpdate, applied to the failed list.
    /// </summary>
    private void AddFailedLeaderboardUpdate(LeaderboardUpdate _leaderboardUpdate)
    {
        PlayerData playerData = EnsurePlayerData(_leaderboardUpdate.PlayerID);

        if(playerData.m_failedLeaderboards.ContainsKey(_leaderboardUpdate.LeaderboardID))
        {
            LeaderboardUpdate entry = playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID];
            
            if((_leaderboardUpdate.LowerIsBetter && _leaderboardUpdate.Score < entry.Score) || (!_leaderboardUpdate.LowerIsBetter && _leaderboardUpdate.Score > entry.Score))
            {
                playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
            }
        }
        else
        {
            playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
        }
    }

    /// <summary>
    /// A request still waiting when the app is paused or closed is ended through the failure path,
    /// which sends the next pending one, so each is ended until the in-flight flags stay cleared.
    /// </summary>
    private void CancelCallbacks()
    {
        // Each simulated failure moves the current update into the failed list and sends the next
        // pending one, so these loops run until no pending update for the current player can still
        // be sent. The placeholder IDs are only logged.
        while(m_isUpdatingAchievement)
        {
            Debug.Log("Social: Cancelling achievement callback");
            OnUnlockAchievementFailed("Unknown", "Cancelled");
        }

        while(m_isUpdatingLeaderboard)
        {
            Debug.Log("Social: Cancelling leaderboard callback");
            OnSubmitScoreFailed("Unknown", "Cancelled");
        }
    }

    /// <summary>
    /// Moves every update stored under the empty player ID to the signed-in player, using the
    /// normal merge rules, and then empties the source lists while leaving the empty-ID entry in
    /// m_playerData. The non-empty ID check also ensures the loops never add to the same
    /// dictionaries they are enumerating, which would throw.
    /// </summary>
    private void ClaimUpdatesWithNoPlayerID()
    {
        string currentPlayerID = PlayerID;
        PlayerData playerDataWithNoPlayerID = null;

        if (!IsPlayerAuthenticated || string.IsNullOrEmpty(currentPlayerID))
        {
            return;
        }

        if (!m_playerData.TryGetValue(string.Empty, out playerDataWithNoPlayerID))
        {
            return;
        }

        foreach (KeyValuePair<string, AchievementUpdate> pair in playerDataWithNoPlayerID.m_pendingAchievements)
        {
            AchievementUpdate entry = pair.Value;
            AchievementUpdate newUpdate = new AchievementUpdate(currentPlayerID, entry.AchievementID, entry.PercentCompleted);
            AddAchievementUpdate(newUpdate);
        }

        playerDataWithNoPlayerID.m_pendingAchievements.Clear();

        foreach (KeyValuePair<string, AchievementUpdate> pair in playerDataWithNoPlayerID.m_failedAchievements)
        {
            AchievementUpdate entry = pair.Value;
            AchievementUpdate newUpdate = new AchievementUpdate(currentPlayerID, entry.AchievementID, entry.PercentCompleted);
            AddFailedAchievementUpdate(newUpdate);
        }

        playerDataWithNoPlayerID.m_failedAchievements.Clear();

        foreach (KeyValuePair<string, LeaderboardUpdate> pair in playerDataWithNoPlayerID.m_pendingLeaderboards)
        {
            LeaderboardUpdate entry = pair.Value;
            LeaderboardUpdate newUpdate = new LeaderboardUpdate(currentPlayerID, entry.LeaderboardID, entry.Score, entry.LowerIsBetter);
            AddLeaderboardUpdate(newUpdate);
        }

        playerDataWithNoPlayerID.m_pendingLeaderboards.Clear();

        foreach (KeyValuePair<string, LeaderboardUpdate> pair in playerDataWithNoPlayerID.m_failedLeaderboards)
        {
            LeaderboardUpdate entry = pair.Value;
            LeaderboardUpdate newUpdate = new LeaderboardUpdate(currentPlayerID, entry.LeaderboardID, entry.Score, entry.LowerIsBetter);
            AddFailedLeaderboardUpdate(newUpdate);
        }

        playerDataWithNoPlayerID.m_failedLeaderboards.Clear();
    }

    /// <summary>
    /// Gets the player's data or creates and registers it, so callers never receive null.
    /// </summary>
    private PlayerData EnsurePlayerData(string _playerID)
    {
        PlayerData playerData = null;

        if(m_playerData.ContainsKey(_playerID))
        {
            playerData = m_playerData[_playerID];
        }
        else
        {
            playerData = new PlayerData();
            m_playerData.Add(_playerID, playerData);
        }

        return playerData;
    }

    private string GetUpdateCachePath()
    {
        // The cache sits in Unity's persistent data folder, which is kept between sessions.
        return Application.persistentDataPath + "/" + c_updateCacheFilename;
    }

    /// <summary>
    /// Queues the updates saved in the cache; a missing, old-version or damaged cache loads nothing.
    /// </summary>
    private void LoadUpdateCache()
    {
        string path = GetUpdateCachePath();
        List<AchievementUpdate> achievementUpdates = new List<AchievementUpdate>();
        List<LeaderboardUpdate> leaderboardUpdates = new List<LeaderboardUpdate>();
        bool loaded = false;

        if(!File.Exists(path))
        {
            return;
        }

        try
        {
            using(FileStream stream = File.OpenRead(path))
            using(ReadSerialiser serialiser = new ReadSerialiser(stream))
            {
                // Records are read into local lists first, so a file that fails partway through
                // adds nothing to the queues.
                loaded = ReadUpdateCache(serialiser, achievementUpdates, leaderboardUpdates);
            }
        }
        catch(System.Exception e)
        {
            // Any exception while opening or reading is logged, and loaded stays false, so the
            // cache is ignored rather than partly applied.
            Debug.LogWarning(e.ToString(), this);
        }

        if(!loaded)
        {
            Debug.Log("Social: Update cache ignored");
            return;
        }

        // Merged through the normal add methods, so cached failed updates come back as pending,
        // and loading on top of existing data merges instead of duplicating.
        achievementUpdates.ForEach(AddAchievementUpdate);
        leaderboardUpdates.ForEach(AddLeaderboardUpdate);
    }

    /// <summary>
    /// Expected layout: a version number, then the header with its two counts, then that many
    /// achievement records, then that many leaderboard records, then the serialiser's end check.
    /// Any step that fails returns false, and the caller then discards whatever was read.
    /// </summary>
    private bool ReadUpdateCache(ReadSerialiser _serialiser, List<AchievementUpdate> o_achievementUpdates, List<LeaderboardUpdate> o_leaderboardUpdates)
    {
        int version = 0;
        CacheHeader header = new CacheHeader();
        _serialiser.Serialise(ref version);

        // The version is checked first, and because of short-circuiting the header is not read at
        // all when the version differs.
        if(version != c_cacheVersion || !header.Serialise(_serialiser))
        {
            return false;
        }

        for(int i = 0; i < header.NumAchievementUpdates; ++i)
        {
            AchievementUpdate achievementUpdate = new AchievementUpdate();

            if(!achievementUpdate.Serialise(_serialiser))
            {
                return false;
            }

            o_achievementUpdates.Add(achievementUpdate);
        }

        for(int i = 0; i < header.NumLeaderboardUpdates; ++i)
        {
            LeaderboardUpdate leaderboardUpdate = new LeaderboardUpdate();

            if(!leaderboardUpdate.Serialise(_serialiser))
            {
                return false;
            }

            o_leaderboardUpdates.Add(leaderboardUpdate);
        }

        return _serialiser.EndOfSerialise();
    }

    /// <summary>
    /// Saves the pending and failed updates of every player.
    /// </summary>
    private void SaveUpdateCache()
    {
        List<AchievementUpdate> achievementUpdates = new List<AchievementUpdate>();
        List<LeaderboardUpdate> leaderboardUpdates = new List<LeaderboardUpdate>();

        foreach(PlayerData playerData in m_playerData.Values)
        {
            // Pending and failed updates are written as the same kind of record, so the difference
            // between them is not kept; on load they all become pending.
            achievementUpdates.AddRange(playerData.m_pendingAchievements.Values);
            achievementUpdates.AddRange(playerData.m_failedAchievements.Values);
            leaderboardUpdates.AddRange(playerData.m_pendingLeaderboards.Values);
            leaderboardUpdates.AddRange(playerData.m_failedLeaderboards.Values);
        }

        try
        {
            // File.Create replaces any existing cache, so the file always holds exactly the
            // current queues.
            using(FileStream stream = File.Create(GetUpdateCachePath()))
            using(WriteSerialiser serialiser = new WriteSerialiser(stream))
            {
                int version = c_cacheVersion;
                serialiser.Serialise(ref version);
                // The header counts must equal the number of records written below, or
                // ReadUpdateCache will reject the file. Return values are not checked when
                // writing.
                new CacheHeader(achievementUpdates.Count, leaderboardUpdates.Count).Serialise(serialiser);

                foreach(AchievementUpdate achievementUpdate in achievementUpdates)
                {
                    achievementUpdate.Serialise(serialiser);
                }

                foreach(LeaderboardUpdate leaderboardUpdate in leaderboardUpdates)
                {
                    leaderboardUpdate.Serialise(serialiser);
                }

                serialiser.EndOfSerialise();
            }
        }
        catch(System.Exception e)
        {
            // A write error is logged and not rethrown; DoShutdown still clears the player data
            // afterwards.
            Debug.LogError(e.ToString(), this);
        }
    }
}
