namespace Gml.Launcher.Assets.Resources {
    /// <summary>
    ///    Строго типизированный класс ресурсов, предназначенный, в частности, для поиска
    ///    локализованных строк и т. д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Gml.Launcher.Assets.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AuthButtonText {
            get {
                return ResourceManager.GetString("AuthButtonText", resourceCulture);
            }
        }
        
        public static string Available {
            get {
                return ResourceManager.GetString("Available", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string BackendChecking {
            get {
                return ResourceManager.GetString("BackendChecking", resourceCulture);
            }
        }
        
        public static string BackendCheckingLonger {
            get {
                return ResourceManager.GetString("BackendCheckingLonger", resourceCulture);
            }
        }
        
        public static string BackendOffline {
            get {
                return ResourceManager.GetString("BackendOffline", resourceCulture);
            }
        }
        
        public static string Cabinet {
            get {
                return ResourceManager.GetString("Cabinet", resourceCulture);
            }
        }
        
        public static string CheckBackendButton {
            get {
                return ResourceManager.GetString("CheckBackendButton", resourceCulture);
            }
        }
        
        public static string CheckBackendMessage {
            get {
                return ResourceManager.GetString("CheckBackendMessage", resourceCulture);
            }
        }
        
        public static string CheckBackendResultFailed {
            get {
                return ResourceManager.GetString("CheckBackendResultFailed", resourceCulture);
            }
        }
        
        public static string CheckBackendResultSuccessful {
            get {
                return ResourceManager.GetString("CheckBackendResultSuccessful", resourceCulture);
            }
        }
        
        public static string CheckBackendTitle {
            get {
                return ResourceManager.GetString("CheckBackendTitle", resourceCulture);
            }
        }
        
        public static string CheckingFileIntegrity {
            get {
                return ResourceManager.GetString("CheckingFileIntegrity", resourceCulture);
            }
        }
        
        public static string CheckUpdates {
            get {
                return ResourceManager.GetString("CheckUpdates", resourceCulture);
            }
        }
        
        public static string DefaultDRpcText {
            get {
                return ResourceManager.GetString("DefaultDRpcText", resourceCulture);
            }
        }
        
        public static string DynamicValue {
            get {
                return ResourceManager.GetString("DynamicValue", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string Empty {
            get {
                return ResourceManager.GetString("Empty", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string FailedOs {
            get {
                return ResourceManager.GetString("FailedOs", resourceCulture);
            }
        }
        
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        public static string FullScreen {
            get {
                return ResourceManager.GetString("FullScreen", resourceCulture);
            }
        }
        
        public static string GameProfileError {
            get {
                return ResourceManager.GetString("GameProfileError", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string InstallationDirectory {
            get {
                return ResourceManager.GetString("InstallationDirectory", resourceCulture);
            }
        }
        
        public static string InstallingUpdates {
            get {
                return ResourceManager.GetString("InstallingUpdates", resourceCulture);
            }
        }
        
        public static string InvalidAuthData {
            get {
                return ResourceManager.GetString("InvalidAuthData", resourceCulture);
            }
        }
        
        public static string InvalidFolder {
            get {
                return ResourceManager.GetString("InvalidFolder", resourceCulture);
            }
        }
        
        public static string InvalidSession {
            get {
                return ResourceManager.GetString("InvalidSession", resourceCulture);
            }
        }
        
        public static string IsDiskFull {
            get {
                return ResourceManager.GetString("IsDiskFull", resourceCulture);
            }
        }
        
        public static string JavaNotFound {
            get {
                return ResourceManager.GetString("JavaNotFound", resourceCulture);
            }
        }
        
        public static string Launching {
            get {
                return ResourceManager.GetString("Launching", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LostConnection {
            get {
                return ResourceManager.GetString("LostConnection", resourceCulture);
            }
        }
        
        public static string MinecraftExceptionStartException {
            get {
                return ResourceManager.GetString("MinecraftExceptionStartException", resourceCulture);
            }
        }
        
        public static string ModDisabled {
            get {
                return ResourceManager.GetString("ModDisabled", resourceCulture);
            }
        }
        
        public static string ModEnabled {
            get {
                return ResourceManager.GetString("ModEnabled", resourceCulture);
            }
        }
        
        public static string ModsEmpty {
            get {
                return ResourceManager.GetString("ModsEmpty", resourceCulture);
            }
        }
        
        public static string ModsList {
            get {
                return ResourceManager.GetString("ModsList", resourceCulture);
            }
        }
        
        public static string ModsListDescription {
            get {
                return ResourceManager.GetString("ModsListDescription", resourceCulture);
            }
        }
        
        public static string News {
            get {
                return ResourceManager.GetString("News", resourceCulture);
            }
        }
        
        public static string NewsEmptyContent {
            get {
                return ResourceManager.GetString("NewsEmptyContent", resourceCulture);
            }
        }
        
        public static string NewsEmptyTitle {
            get {
                return ResourceManager.GetString("NewsEmptyTitle", resourceCulture);
            }
        }
        
        public static string NewsOffline {
            get {
                return ResourceManager.GetString("NewsOffline", resourceCulture);
            }
        }
        
        public static string NotSetting {
            get {
                return ResourceManager.GetString("NotSetting", resourceCulture);
            }
        }
        
        public static string OfflineDescription {
            get {
                return ResourceManager.GetString("OfflineDescription", resourceCulture);
            }
        }
        
        public static string OfflineMode {
            get {
                return ResourceManager.GetString("OfflineMode", resourceCulture);
            }
        }
        
        public static string OnServers {
            get {
                return ResourceManager.GetString("OnServers", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string Play {
            get {
                return ResourceManager.GetString("Play", resourceCulture);
            }
        }
        
        public static string PlayDRpcText {
            get {
                return ResourceManager.GetString("PlayDRpcText", resourceCulture);
            }
        }
        
        public static string PlayersShort {
            get {
                return ResourceManager.GetString("PlayersShort", resourceCulture);
            }
        }
        
        public static string PreparingLaunch {
            get {
                return ResourceManager.GetString("PreparingLaunch", resourceCulture);
            }
        }
        
        public static string ProfileNotConfigured {
            get {
                return ResourceManager.GetString("ProfileNotConfigured", resourceCulture);
            }
        }
        
        public static string Reconnecting {
            get {
                return ResourceManager.GetString("Reconnecting", resourceCulture);
            }
        }
        
        public static string RestartButton {
            get {
                return ResourceManager.GetString("RestartButton", resourceCulture);
            }
        }
        
        public static string SentrySDKInit {
            get {
                return ResourceManager.GetString("SentrySDKInit", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string SettingsRamDescription {
            get {
                return ResourceManager.GetString("SettingsRamDescription", resourceCulture);
            }
        }
        
        public static string SettingsRamTitle {
            get {
                return ResourceManager.GetString("SettingsRamTitle", resourceCulture);
            }
        }
        
        public static string Stay {
            get {
                return ResourceManager.GetString("Stay", resourceCulture);
            }
        }
        
        public static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        public static string UnitMb {
            get {
                return ResourceManager.GetString("UnitMb", resourceCulture);
            }
        }
        
        public static string Updating {
            get {
                return ResourceManager.GetString("Updating", resourceCulture);
            }
        }
        
        public static string UpdatingDescription {
            get {
                return ResourceManager.GetString("UpdatingDescription", resourceCulture);
            }
        }
        
        public static string VpnUse {
            get {
                return ResourceManager.GetString("VpnUse", resourceCulture);
            }
        }
        
        public static string Website {
            get {
                return ResourceManager.GetString("Website", resourceCulture);
            }
        }
        
        public static string WindowSize {
            get {
                return ResourceManager.GetString("WindowSize", resourceCulture);
            }
        }
        
        public static string TwoFactorTitle {
            get {
                return ResourceManager.GetString("TwoFactorTitle", resourceCulture);
            }
        }
        
        public static string TwoFactorDescription {
            get {
                return ResourceManager.GetString("TwoFactorDescription", resourceCulture);
            }
        }
        
        public static string NoInstancesRunning {
            get {
                return ResourceManager.GetString("NoInstancesRunning", resourceCulture);
            }
        }
        
        public static string GameVersionFormat {
            get {
                return ResourceManager.GetString("GameVersionFormat", resourceCulture);
            }
        }
        
        public static string LauncherVersion {
            get {
                return ResourceManager.GetString("LauncherVersion", resourceCulture);
            }
        }
        
        public static string ClientBuild {
            get {
                return ResourceManager.GetString("ClientBuild", resourceCulture);
            }
        }
        
        public static string ClientBuildDesc {
            get {
                return ResourceManager.GetString("ClientBuildDesc", resourceCulture);
            }
        }
        
        public static string RamSettingsTitle {
            get {
                return ResourceManager.GetString("RamSettingsTitle", resourceCulture);
            }
        }
        
        public static string RamSettingsDescription {
            get {
                return ResourceManager.GetString("RamSettingsDescription", resourceCulture);
            }
        }
        
        public static string UpdatesTitle {
            get {
                return ResourceManager.GetString("UpdatesTitle", resourceCulture);
            }
        }
        
        public static string UpdatesDescription {
            get {
                return ResourceManager.GetString("UpdatesDescription", resourceCulture);
            }
        }
        
        public static string CheckUpdatesOnStart {
            get {
                return ResourceManager.GetString("CheckUpdatesOnStart", resourceCulture);
            }
        }
        
        public static string AutoUpdateProfiles {
            get {
                return ResourceManager.GetString("AutoUpdateProfiles", resourceCulture);
            }
        }
        
        public static string UpdatesNote {
            get {
                return ResourceManager.GetString("UpdatesNote", resourceCulture);
            }
        }
        
        public static string AdvancedTitle {
            get {
                return ResourceManager.GetString("AdvancedTitle", resourceCulture);
            }
        }
        
        public static string AdvancedDescription {
            get {
                return ResourceManager.GetString("AdvancedDescription", resourceCulture);
            }
        }
        
        public static string CloseLauncherAfterGame {
            get {
                return ResourceManager.GetString("CloseLauncherAfterGame", resourceCulture);
            }
        }
        
        public static string ShowConsoleOnStart {
            get {
                return ResourceManager.GetString("ShowConsoleOnStart", resourceCulture);
            }
        }
        
        public static string ConsoleNote {
            get {
                return ResourceManager.GetString("ConsoleNote", resourceCulture);
            }
        }
        
        public static string OurWebsite {
            get {
                return ResourceManager.GetString("OurWebsite", resourceCulture);
            }
        }
        
        public static string FriendsTitle {
            get {
                return ResourceManager.GetString("FriendsTitle", resourceCulture);
            }
        }
        
        public static string FriendsSearchPlaceholder {
            get {
                return ResourceManager.GetString("FriendsSearchPlaceholder", resourceCulture);
            }
        }
        
        public static string FriendsLoading {
            get {
                return ResourceManager.GetString("FriendsLoading", resourceCulture);
            }
        }
        
        public static string FriendsIncomingRequests {
            get {
                return ResourceManager.GetString("FriendsIncomingRequests", resourceCulture);
            }
        }
        
        public static string FriendsWantsToAdd {
            get {
                return ResourceManager.GetString("FriendsWantsToAdd", resourceCulture);
            }
        }
        
        public static string FriendsAccept {
            get {
                return ResourceManager.GetString("FriendsAccept", resourceCulture);
            }
        }
        
        public static string FriendsReject {
            get {
                return ResourceManager.GetString("FriendsReject", resourceCulture);
            }
        }
        
        public static string FriendsJoin {
            get {
                return ResourceManager.GetString("FriendsJoin", resourceCulture);
            }
        }
        
        public static string FriendsJoinInvite {
            get {
                return ResourceManager.GetString("FriendsJoinInvite", resourceCulture);
            }
        }
        
        public static string FriendsInvite {
            get {
                return ResourceManager.GetString("FriendsInvite", resourceCulture);
            }
        }
        
        public static string FriendsInvited {
            get {
                return ResourceManager.GetString("FriendsInvited", resourceCulture);
            }
        }
        
        public static string FriendsRemove {
            get {
                return ResourceManager.GetString("FriendsRemove", resourceCulture);
            }
        }
        
        public static string FriendsOutgoingRequests {
            get {
                return ResourceManager.GetString("FriendsOutgoingRequests", resourceCulture);
            }
        }
        
        public static string FriendsAwaitingResponse {
            get {
                return ResourceManager.GetString("FriendsAwaitingResponse", resourceCulture);
            }
        }
        
        public static string FriendsCancel {
            get {
                return ResourceManager.GetString("FriendsCancel", resourceCulture);
            }
        }
        
        public static string FriendsEmpty {
            get {
                return ResourceManager.GetString("FriendsEmpty", resourceCulture);
            }
        }
        
        public static string FriendsOnline {
            get {
                return ResourceManager.GetString("FriendsOnline", resourceCulture);
            }
        }
        
        public static string FriendsOffline {
            get {
                return ResourceManager.GetString("FriendsOffline", resourceCulture);
            }
        }
        
        public static string FriendsOnlineProfile {
            get {
                return ResourceManager.GetString("FriendsOnlineProfile", resourceCulture);
            }
        }
        
        public static string FriendsInvitesTo {
            get {
                return ResourceManager.GetString("FriendsInvitesTo", resourceCulture);
            }
        }
        
        public static string ModsTitle {
            get {
                return ResourceManager.GetString("ModsTitle", resourceCulture);
            }
        }
        
        public static string ModsRequired {
            get {
                return ResourceManager.GetString("ModsRequired", resourceCulture);
            }
        }
        
        public static string ModsRequiredDescription {
            get {
                return ResourceManager.GetString("ModsRequiredDescription", resourceCulture);
            }
        }
        
        public static string ModsRequiredBadge {
            get {
                return ResourceManager.GetString("ModsRequiredBadge", resourceCulture);
            }
        }
        
        public static string ModsOptional {
            get {
                return ResourceManager.GetString("ModsOptional", resourceCulture);
            }
        }
        
        public static string ModsOptionalDescription {
            get {
                return ResourceManager.GetString("ModsOptionalDescription", resourceCulture);
            }
        }
        
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        public static string ConnectionErrorMessage {
            get {
                return ResourceManager.GetString("ConnectionErrorMessage", resourceCulture);
            }
        }
        
        public static string SettingsLauncherTitle {
            get {
                return ResourceManager.GetString("SettingsLauncherTitle", resourceCulture);
            }
        }
        
        public static string SettingsLauncherDescription {
            get {
                return ResourceManager.GetString("SettingsLauncherDescription", resourceCulture);
            }
        }
        
        public static string SettingsLanguage {
            get {
                return ResourceManager.GetString("SettingsLanguage", resourceCulture);
            }
        }
        
        public static string SettingsClientBuild {
            get {
                return ResourceManager.GetString("SettingsClientBuild", resourceCulture);
            }
        }
        
        public static string SettingsClientBuildNote {
            get {
                return ResourceManager.GetString("SettingsClientBuildNote", resourceCulture);
            }
        }
        
        public static string SettingsClientFiles {
            get {
                return ResourceManager.GetString("SettingsClientFiles", resourceCulture);
            }
        }
        
        public static string SettingsClientFilesDesc {
            get {
                return ResourceManager.GetString("SettingsClientFilesDesc", resourceCulture);
            }
        }
        
        public static string SettingsInstallFolder {
            get {
                return ResourceManager.GetString("SettingsInstallFolder", resourceCulture);
            }
        }
        
        public static string SettingsOpenFolder {
            get {
                return ResourceManager.GetString("SettingsOpenFolder", resourceCulture);
            }
        }
        
        public static string SettingsChangePath {
            get {
                return ResourceManager.GetString("SettingsChangePath", resourceCulture);
            }
        }
        
        public static string SettingsPathNote {
            get {
                return ResourceManager.GetString("SettingsPathNote", resourceCulture);
            }
        }
        
        public static string SettingsGameWindow {
            get {
                return ResourceManager.GetString("SettingsGameWindow", resourceCulture);
            }
        }
        
        public static string SettingsGameWindowDesc {
            get {
                return ResourceManager.GetString("SettingsGameWindowDesc", resourceCulture);
            }
        }
        
        public static string SettingsFullscreen {
            get {
                return ResourceManager.GetString("SettingsFullscreen", resourceCulture);
            }
        }
        
        public static string SettingsWindowSize {
            get {
                return ResourceManager.GetString("SettingsWindowSize", resourceCulture);
            }
        }
        
        public static string SettingsWindowSizeNote {
            get {
                return ResourceManager.GetString("SettingsWindowSizeNote", resourceCulture);
            }
        }
        
        public static string SettingsFullscreenNote {
            get {
                return ResourceManager.GetString("SettingsFullscreenNote", resourceCulture);
            }
        }
        
        public static string SettingsMemory {
            get {
                return ResourceManager.GetString("SettingsMemory", resourceCulture);
            }
        }
        
        public static string SettingsMemoryDesc {
            get {
                return ResourceManager.GetString("SettingsMemoryDesc", resourceCulture);
            }
        }
        
        public static string SettingsAutoRam {
            get {
                return ResourceManager.GetString("SettingsAutoRam", resourceCulture);
            }
        }
        
        public static string SettingsAutoRamTitle {
            get {
                return ResourceManager.GetString("SettingsAutoRamTitle", resourceCulture);
            }
        }
        
        public static string SettingsAutoRamNote {
            get {
                return ResourceManager.GetString("SettingsAutoRamNote", resourceCulture);
            }
        }
        
        public static string SettingsAllocatedRam {
            get {
                return ResourceManager.GetString("SettingsAllocatedRam", resourceCulture);
            }
        }
        
        public static string SettingsAllocatedRamDesc {
            get {
                return ResourceManager.GetString("SettingsAllocatedRamDesc", resourceCulture);
            }
        }
        
        public static string SettingsMB {
            get {
                return ResourceManager.GetString("SettingsMB", resourceCulture);
            }
        }
        
        public static string SettingsMinimum {
            get {
                return ResourceManager.GetString("SettingsMinimum", resourceCulture);
            }
        }
        
        public static string SettingsMaximum {
            get {
                return ResourceManager.GetString("SettingsMaximum", resourceCulture);
            }
        }
        
        public static string SettingsManualRamNote {
            get {
                return ResourceManager.GetString("SettingsManualRamNote", resourceCulture);
            }
        }
        
        public static string NoProfileSelected {
            get {
                return ResourceManager.GetString("NoProfileSelected", resourceCulture);
            }
        }
        
        public static string SelectProfileHint {
            get {
                return ResourceManager.GetString("SelectProfileHint", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string LoginTitle {
            get {
                return ResourceManager.GetString("LoginTitle", resourceCulture);
            }
        }
        
        public static string LoginDescription {
            get {
                return ResourceManager.GetString("LoginDescription", resourceCulture);
            }
        }
        
        public static string LoginEmailOrNick {
            get {
                return ResourceManager.GetString("LoginEmailOrNick", resourceCulture);
            }
        }
        
        public static string LoginPassword {
            get {
                return ResourceManager.GetString("LoginPassword", resourceCulture);
            }
        }
        
        public static string LoginButton {
            get {
                return ResourceManager.GetString("LoginButton", resourceCulture);
            }
        }
        
        public static string LoginNoAccount {
            get {
                return ResourceManager.GetString("LoginNoAccount", resourceCulture);
            }
        }
        
        public static string LoginRegister {
            get {
                return ResourceManager.GetString("LoginRegister", resourceCulture);
            }
        }
        
        public static string LoginConfirm {
            get {
                return ResourceManager.GetString("LoginConfirm", resourceCulture);
            }
        }
        
        public static string LoginMyAccounts {
            get {
                return ResourceManager.GetString("LoginMyAccounts", resourceCulture);
            }
        }
        
        public static string LoginSelectAccount {
            get {
                return ResourceManager.GetString("LoginSelectAccount", resourceCulture);
            }
        }
        
        public static string LoginSavedSession {
            get {
                return ResourceManager.GetString("LoginSavedSession", resourceCulture);
            }
        }
        
        public static string LoginAddAccount {
            get {
                return ResourceManager.GetString("LoginAddAccount", resourceCulture);
            }
        }
        
        public static string SidebarHome {
            get {
                return ResourceManager.GetString("SidebarHome", resourceCulture);
            }
        }
        
        public static string SidebarSettings {
            get {
                return ResourceManager.GetString("SidebarSettings", resourceCulture);
            }
        }
        
        public static string SidebarSite {
            get {
                return ResourceManager.GetString("SidebarSite", resourceCulture);
            }
        }
        
        public static string SidebarLogout {
            get {
                return ResourceManager.GetString("SidebarLogout", resourceCulture);
            }
        }
        
        public static string OverviewOnline {
            get {
                return ResourceManager.GetString("OverviewOnline", resourceCulture);
            }
        }
        
        public static string OverviewNotRunning {
            get {
                return ResourceManager.GetString("OverviewNotRunning", resourceCulture);
            }
        }
        
        public static string OverviewSelected {
            get {
                return ResourceManager.GetString("OverviewSelected", resourceCulture);
            }
        }
        
        public static string OverviewRunning {
            get {
                return ResourceManager.GetString("OverviewRunning", resourceCulture);
            }
        }
        
        public static string OverviewAccount {
            get {
                return ResourceManager.GetString("OverviewAccount", resourceCulture);
            }
        }
        
        public static string OverviewYourAccount {
            get {
                return ResourceManager.GetString("OverviewYourAccount", resourceCulture);
            }
        }
        
        public static string OverviewActiveNow {
            get {
                return ResourceManager.GetString("OverviewActiveNow", resourceCulture);
            }
        }
        
        public static string OverviewChangeAccount {
            get {
                return ResourceManager.GetString("OverviewChangeAccount", resourceCulture);
            }
        }
        
        public static string OverviewChooseAnotherProfile {
            get {
                return ResourceManager.GetString("OverviewChooseAnotherProfile", resourceCulture);
            }
        }
        
        public static string OverviewNotEnoughMemory {
            get {
                return ResourceManager.GetString("OverviewNotEnoughMemory", resourceCulture);
            }
        }
        
        public static string OverviewRecommended {
            get {
                return ResourceManager.GetString("OverviewRecommended", resourceCulture);
            }
        }
        
        public static string OverviewAllocatedNow {
            get {
                return ResourceManager.GetString("OverviewAllocatedNow", resourceCulture);
            }
        }
        
        public static string OverviewMemoryWarning {
            get {
                return ResourceManager.GetString("OverviewMemoryWarning", resourceCulture);
            }
        }
        
        public static string OverviewPlayAnyway {
            get {
                return ResourceManager.GetString("OverviewPlayAnyway", resourceCulture);
            }
        }
        
        public static string OverviewConfigure {
            get {
                return ResourceManager.GetString("OverviewConfigure", resourceCulture);
            }
        }
        
        public static string SettingsProxyConnection {
            get {
                return ResourceManager.GetString("SettingsProxyConnection", resourceCulture);
            }
        }
        
        public static string SidebarSkinCape {
            get {
                return ResourceManager.GetString("SidebarSkinCape", resourceCulture);
            }
        }
        
        public static string SkinPageTitle {
            get {
                return ResourceManager.GetString("SkinPageTitle", resourceCulture);
            }
        }
        
        public static string UploadSkin {
            get {
                return ResourceManager.GetString("UploadSkin", resourceCulture);
            }
        }
        
        public static string UploadCape {
            get {
                return ResourceManager.GetString("UploadCape", resourceCulture);
            }
        }
    }
}
